using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class GetLayerCompletedEventArgs : RequestCompletedEventArgs
	{
		public GetLayerCompletedEventArgs(IRestResponse response)
		{
			// This reply carries the layer fields at its top level rather than under data.
			GetLayerResponse content = ParseResponse<GetLayerResponse>(response);
			if (success)
			{
				// The layer is copied field by field into a new JallenexLayer; a field added to
				// the reply must also be added here.
				layer = new JallenexLayer
				{
					layer_name = content.layer_name,
					configured = content.configured,
					display_name = content.display_name,
					client_display_name = content.client_display_name,
					published_id = content.published_id,
					staging_id = content.staging_id,
					shape_type = content.shape_type,
					last_published = content.last_published,
					percentage_imported = content.percentage_imported,
					status = content.status
				};
			}
		}

		/// <summary>
		/// Null when the request failed.
		/// </summary>
		public JallenexLayer layer { get; private set; }
	}
}

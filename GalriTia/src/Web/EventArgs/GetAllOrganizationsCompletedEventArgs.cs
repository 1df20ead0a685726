/*
 * Builds event data for an organizations-list reply, exposing its data only when the shared parse
 * succeeds.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class GetAllOrganizationsCompletedEventArgs : RequestCompletedEventArgs
	{
		public GetAllOrganizationsCompletedEventArgs(IRestResponse response)
		{
			var content = ParseResponse<GetAllOrganizationsResponse>(response);
			if (success)
			{
				// The this. prefix picks the property over the constructor parameter of the same
				// name.
				this.response = content.data;
			}
		}

		public GetAllOrganizationsResponse.GetAllOrganizationsResponseData response { get; private set; }
	}
}

/*
 * Builds event data for a prepare-for-upload reply, exposing its result only when the shared parse
 * succeeds.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class PrepareForUploadCompletedEventArgs : RequestCompletedEventArgs
	{
		public PrepareForUploadCompletedEventArgs(IRestResponse response)
		{
			PrepareForUploadResponse content = ParseResponse<PrepareForUploadResponse>(response);

			if (success)
			{
				result = content.data;
			}
		}

		/// <summary>
		/// Left null on failure.
		/// </summary>
		public PrepareForUploadResult result { get; private set; }
	}
}

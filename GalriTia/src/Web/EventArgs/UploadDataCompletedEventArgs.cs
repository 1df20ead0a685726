/*
 * Builds event data for an upload reply, exposing its UploadResult as Result only when parsing
 * succeeds.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class UploadDataCompletedEventArgs : RequestCompletedEventArgs
	{
		public UploadDataCompletedEventArgs(IRestResponse response)
		{
			UploadDataResponse content = ParseResponse<UploadDataResponse>(response);
			if (success)
			{
				Result = content.data;
			}
		}

		/// <summary>
		/// Null on failure.
		/// </summary>
		public UploadResult Result { get; private set; }
	}
}

/*
 * Builds event data for a cancel-job reply, keeping the server's result only when the shared parse
 * succeeds.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class CancelJobCompletedEventArgs : RequestCompletedEventArgs
	{
		public CancelJobCompletedEventArgs(IRestResponse response)
		{
			CancelJobResponse content = ParseResponse<CancelJobResponse>(response);
			// On failure content may be null.
			if (success)
			{
				result = content.data;
			}
		}

		public CancelJobResult result { get; private set; }
	}
}

/*
 * Builds event data for a submit-job reply and its result.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class SubmitJobCompletedEventArgs : RequestCompletedEventArgs
	{
		public SubmitJobCompletedEventArgs(IRestResponse response)
		{
			SubmitJobResponse content = ParseResponse<SubmitJobResponse>(response);
			// True only for a completed request with HTTP 200 whose body reports success.
			if (success)
			{
				result = content.data;
			}
		}

		public SubmitJobResult result { get; private set; }
	}
}

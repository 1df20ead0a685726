/*
 * Builds event data for a status reply, exposing its result only when the shared parse reports
 * success.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class GetStatusCompletedEventArgs : RequestCompletedEventArgs
	{
		public GetStatusCompletedEventArgs(IRestResponse response)
		{
			GetStatusResponse content = ParseResponse<GetStatusResponse>(response);
			if (success)
			{
				result = content.data;
			}
		}

		/// <summary>
		/// Null on failure.
		/// </summary>
		public GetStatusResult result { get; private set; }
	}
}

/*
 * Builds event data for a notify-finished reply, exposing its result only when the shared parse
 * reports success.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class NotifyFinishedCompletedEventArgs : RequestCompletedEventArgs
	{
		public NotifyFinishedCompletedEventArgs(IRestResponse response)
		{
			NotifyFinishedResponse content = ParseResponse<NotifyFinishedResponse>(response);
			if (success)
			{
				result = content.data;
			}
		}

		/// <summary>
		/// Left null on failure.
		/// </summary>
		public NotifyFinishedResult result { get; private set; }
	}
}

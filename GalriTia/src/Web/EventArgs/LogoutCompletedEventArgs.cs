/*
 * Builds event data for a logout reply; only the inherited success and error fields carry its
 * outcome.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class LogoutCompletedEventArgs : RequestCompletedEventArgs
	{
		public LogoutCompletedEventArgs(IRestResponse response)
		{
			LogoutResponse content = ParseResponse<LogoutResponse>(response);
		}
	}
}

/*
 * Builds event data for a token reply, keeping its authentication data only when parsing reports
 * success.
 */
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web.EventArgs
{
	public class GetTokenCompletedEventArgs : RequestCompletedEventArgs
	{
		public GetTokenCompletedEventArgs(IRestResponse response)
		{
			GetTokenResponse content = ParseResponse<GetTokenResponse>(response);
			if (success)
			{
				authenticate_data = content.data;
			}
		}

		/// <summary>
		/// Left null on failure.
		/// </summary>
		public AuthenticateData authenticate_data { get; private set; }
	}
}

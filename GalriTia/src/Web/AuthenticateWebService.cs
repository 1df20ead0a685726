/*
 * Sends Authenticate service calls to a REST endpoint and reports the replies through events. The
 * base address comes from the JALLENEX_SITE environment variable when it is set, otherwise from
 * the built-in site. Each call targets index.php with svc and tsk naming the operation and runs
 * asynchronously. The callback wraps the raw response in event args and raises the matching event
 * only if a handler is attached.
 */
using System;
using GalriTia.Web.EventArgs;
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web
{
    // The main entry point for all Authenticate requests.
    public class AuthenticateWebService
    {
        private const string Site = "https://gisstaging.example/chs/v1";
        private const string Client = "YOUR_CLIENT_ID";
        private RestClient restClient;

        public AuthenticateWebService()
        {
            this.restClient = new RestClient(Environment.GetEnvironmentVariable("JALLENEX_SITE") ?? Site);
        }

        public event EventHandler<GetTokenCompletedEventArgs> GetTokenCompleted;

        public event EventHandler<LogoutCompletedEventArgs> LogoutCompleted;

        public void GetTokenAsync(string user, string password)
        {
            // Nulls become empty strings, so every parameter is still sent, just blank.
            user = user ?? string.Empty;
            password = password ?? string.Empty;

            // As a POST, these parameters travel in the form body rather than in the URL.
            var req = new RestRequest("index.php", Method.POST);
            req.AddParameter("svc", "Authenticate");
            req.AddParameter("tsk", "getToken");

            req.AddParameter("user", user);

            req.AddParameter("pass", password);

            req.AddParameter("client", Client);

            // Returns before the reply arrives; the result reaches callers only through
            // GetTokenCompleted.
            this.restClient.ExecuteAsync(req, GetTokenCallback);
        }

        public void LogoutAsync(string key)
        {
            key = key ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET);
            req.AddParameter("svc", "Authenticate");
            req.AddParameter("tsk", "logout");

            req.AddParameter("key", key);

            this.restClient.ExecuteAsync(req, LogoutCallback);
        }

        private void GetTokenCallback(IRestResponse response)
        {
            if (this.GetTokenCompleted != null)
            {
                this.GetTokenCompleted(this, new GetTokenCompletedEventArgs(response));
            }
        }

        private void LogoutCallback(IRestResponse response)
        {
            if (this.LogoutCompleted != null)
            {
                this.LogoutCompleted(this, new LogoutCompletedEventArgs(response));
            }
        }
    }
}

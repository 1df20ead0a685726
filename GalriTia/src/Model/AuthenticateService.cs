/*
 * Wraps AuthenticateWebService's event-based token and logout calls in callback form. Each
 * callback-taking call stores the caller's callback in a field and starts the web request. The
 * Completed handler wired in the constructor later reads that field and turns the event args into
 * a key, an error code and a message. The blocking Logout instead attaches a one-shot handler that
 * completes a task, then waits on it. Because the constructor's handler also sees that event, it
 * clears the stored logout callback after use.
 */
using System;
using GalriTia.Web;
using System.Threading.Tasks;

namespace GalriTia.Model
{
    public class AuthenticateService : IAuthenticateService
    {
        private AuthenticateWebService webService;
        private Action<AuthenticateData, string, string> getTokenCallback;
        private Action<string, string> logoutCallback;

        public AuthenticateService()
        {
            webService = new AuthenticateWebService();
            webService.GetTokenCompleted += OnGetTokenCompleted;
            webService.LogoutCompleted += OnLogoutCompleted;
        }

        #region IAuthenticateService implementation
        public void GetAuthenticateData(string userName, string password, Action<AuthenticateData, string, string> callback)
        {
            getTokenCallback = callback;
            webService.GetTokenAsync(userName, password);
        }

        public void Logout(string key, Action<string, string> callback)
        {
            logoutCallback = callback;
            webService.LogoutAsync(key);
        }

        public void Logout(string key)
        {
            var logoutTask = LogoutTask(key);
            // Blocks the calling thread until LogoutCompleted fires; the task's success flag is
            // not read, so a failed logout is not reported to the caller.
            logoutTask.Wait();
        }
        #endregion

        #region helper methods
        private void OnGetTokenCompleted(object sender, Web.EventArgs.GetTokenCompletedEventArgs e)
        {
            AuthenticateData authenticateData;

            if (true == e.success)
            {
                authenticateData = new AuthenticateData()
                {
                    Key = e.authenticate_data.key
                };

                // Good login
                getTokenCallback(authenticateData, e.error_code, e.user_message);
            }
            else
            {
                // On failure the user-facing message is preferred; when it is null or empty the
                // raw error text is passed instead, with no AuthenticateData.
                string error = e.user_message;

                if (string.IsNullOrEmpty(error))
                {
                    error = e.error;
                }

                // NOTE: Invalid login is not an error we designate
                getTokenCallback(null, e.error_code, error);
            }
        }

        private void OnLogoutCompleted(object sender, Web.EventArgs.LogoutCompletedEventArgs e)
        {
            // The synchronous logout also fires LogoutCompleted, so the callback passed to the
            // async Logout is cleared once it has run.
            var callback = logoutCallback;
            logoutCallback = null;
            if (callback != null)
            {
                if (true == e.success)
                {
                    // Success is reported as an empty error code and message, not null.
                    callback(string.Empty, string.Empty);
                }
                else
                {
                    callback(e.error_code, e.user_message);
                }
            }
        }

        private Task<bool> LogoutTask(string key)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The handler removes itself, so each synchronous logout leaves no handler behind.
            EventHandler<Web.EventArgs.LogoutCompletedEventArgs> logoutCompleted = null;
            logoutCompleted = (sender, e) =>
            {
                webService.LogoutCompleted -= logoutCompleted;
                // TrySetResult tolerates a second completion instead of throwing.
                tcs.TrySetResult(e.success);
            };
            webService.LogoutCompleted += logoutCompleted;
            webService.LogoutAsync(key);
            return tcs.Task;
        }
        #endregion
    }
}

using System;
using Utilities;
using CommonServiceLocator;
using GalriTia.Web.Messages;
using RestSharp;
using RestSharp.Serialization.Json;
using System.Net;

namespace GalriTia.Web.EventArgs
{
	/// <summary>
	/// Base for all reply event args; subclass constructors call ParseResponse and read the payload
	/// only when success is true.
	/// </summary>
	public class RequestCompletedEventArgs : System.EventArgs
	{
		#region ' Properties '

		/// <summary>
		/// False by default; only a completed 200 reply whose body reports success sets it true.
		/// </summary>
		public Boolean success { get; protected set; }

		/// <summary>
		/// The error message returned from the server on failure.
		/// </summary>
		public string error { get; protected set; }

		/// <summary>
		/// A string identifying the error
		/// </summary>
		public string error_code { get; protected set; }

		/// <summary>
		/// A user-friendly message indicating why the error occurred
		/// </summary>
		public string user_message { get; protected set; }

		/// <summary>
		/// A string identifying the error type
		/// </summary>
		public string error_type { get; protected set; }
		#endregion ' Properties '

		/// <summary>
		/// Performs shared routine processing on the response and returns the
		/// re-parsed content
		/// </summary>
		/// <typeparam name="T"> Type of the WebResponse subclass </typeparam>
		/// <param name="restResponse"> The RestResponse or AsyncCompletedEventArgs.RestResponse </param>
		/// <returns> The de-serialized response. Any errors will be set using the
		///	protected properties </returns>
		protected T ParseResponse<T>(IRestResponse restResponse)
		{
			// Needs a ServiceLocator with an ILogger registered, otherwise resolving it throws
			// before any parsing.
			ILogger logger = ServiceLocator.Current.GetInstance<ILogger>();
			// Stays default, null for these classes, on every transport or HTTP failure.
			T deserializedResult = default(T);

			//return value from call.
			if (restResponse.ErrorException != null)
			{
				// A transport exception takes priority over the status checks below.
				error = restResponse.ErrorException.ToString();
				logger.Error("Web request returned exception", error);
			}
			else if (restResponse.ResponseStatus != ResponseStatus.Completed)
			{
				switch (restResponse.ResponseStatus)
				{
					case ResponseStatus.Aborted:
						error = "Error: the web request was aborted";
						break;
					case ResponseStatus.Error:
						error = "Error: the web request returned an Error: " + restResponse.ErrorMessage;
						break;
					case ResponseStatus.TimedOut:
						error = "Error: the web request timed out";
						break;
					case ResponseStatus.None:
						// None means RestSharp has not finished, so it is reported without the
						// Error prefix.
						error = "The web request is still in progress...";
						break;
					default:
						error = "Error: Unexpected response status: '" + restResponse.ResponseStatus + "'";
						break;
				}
			}
			else if (restResponse.StatusCode != HttpStatusCode.OK)
			{
				// Any non-200 code, including other 2xx codes, counts as failure and skips
				// deserialization.
				error = "Error: web request returned an unexpected StatusCode: " + (int)restResponse.StatusCode
					+ " - " + restResponse.StatusDescription;
			}
			else
			{
				deserializedResult = new JsonDeserializer().Deserialize<T>(restResponse);
				// T must derive from WebResponse, otherwise this cast yields null and the reply is
				// reported as having no data.
				var resp = deserializedResult as GalriTia.Web.Messages.WebResponse;
				if (resp == null)
				{
					error = "Error: web request returned no data";
				}
				else
				{
					success = resp.success;
					if (!success)
					{
						error = "Web request returned error: " + resp.error;
						error_code = resp.error_code;
						error_type = resp.error_type;
						user_message = resp.user_message;
						// Falls back to error_code when the service gives no user_message.
						if (string.IsNullOrEmpty(this.user_message))
						{
							this.user_message = this.error_code;
						}
					}
				}
			}

			// if it failed and user_message hasn't been set yet, use error
			if (string.IsNullOrEmpty(user_message))
			{
				// Runs on every path, so any failure gets a non-empty user_message; on success
				// both stay empty.
				user_message = error;
			}

			//display errors
			if (!string.IsNullOrEmpty(error))
			{
				logger.Error("Error parsing response: {0}", error);
			}

			// Returned even when success is false, so callers must check success before using it.
			return deserializedResult;
		}
	}
}

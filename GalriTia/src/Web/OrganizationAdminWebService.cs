/*
 * Issues the OrganizationAdmin getAllOrganizations call and reports the reply through
 * GetAllOrganizationsCompleted. The request is a GET to index.php carrying the session key and a
 * JSON req body with the customer id, the client id and super_exclude_children set to true. The
 * raw response is wrapped in event args and raised only if a handler is attached. The base address
 * comes from JALLENEX_SITE when it is set.
 */
using System;
using GalriTia.Web.EventArgs;
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web
{
    // The main entry point for all OrganizationAdmin requests.
    public class OrganizationAdminWebService
    {
        private const string Site = "https://gisstaging.example/chs/v1";
        private const string Client = "YOUR_CLIENT_ID";
        private RestClient restClient;

        public OrganizationAdminWebService()
        {
            this.restClient = new RestClient(Environment.GetEnvironmentVariable("JALLENEX_SITE") ?? Site);
        }

        public event EventHandler<GetAllOrganizationsCompletedEventArgs> GetAllOrganizationsCompleted;

        public void GetAllOrganizationsAsync(string key, string customerId)
        {
            key = key ?? string.Empty;
            // A null customer id is sent as an empty string rather than omitted.
            customerId = customerId ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "OrganizationAdmin");
            req.AddParameter("tsk", "getAllOrganizations");

            req.AddParameter("key", key);

            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new GetAllOrganizationsRequest
                {
                    customer_id = customerId,
                    client = Client,
                    super_exclude_children = true,
                }));

            this.restClient.ExecuteAsync(req, GetAllOrganizationsCallback);
        }

        private void GetAllOrganizationsCallback(IRestResponse response)
        {
            if (this.GetAllOrganizationsCompleted != null)
            {
                this.GetAllOrganizationsCompleted(this, new GetAllOrganizationsCompletedEventArgs(response));
            }
        }
    }
}

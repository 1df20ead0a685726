/*
 * Wraps the HostedData service tasks (cancel, submit, status, single layer, layer list, upload
 * preparation, upload and finish notification) as fire-and-forget calls whose replies arrive
 * through one event per task. Each method blanks null arguments and builds a request to index.php
 * with svc and tsk. It adds the session key and a req parameter holding a JSON body that always
 * includes the client id, then hands the request to RestSharp's ExecuteAsync. The task's private
 * callback wraps the raw IRestResponse in its event args and raises the event only when a handler
 * is attached, so a reply with no subscriber is dropped. Only the upload is a POST.
 */
using System;
using GalriTia.Web.EventArgs;
using GalriTia.Web.Extensions;
using GalriTia.Web.Messages;
using RestSharp;

namespace GalriTia.Web
{
    // The main entry point for all HostedData requests.
    public class HostedDataWebService
    {
        /// <summary>
        /// Used only when JALLENEX_SITE is unset; all three web services share this default.
        /// </summary>
        private const string Site = "https://gisstaging.example/chs/v1";
        /// <summary>
        /// Sent as the client field inside every req body this class builds.
        /// </summary>
        private const string Client = "YOUR_CLIENT_ID";
        /// <summary>
        /// One client per service instance, reused by every request; the base address is fixed at
        /// construction, so a later change to JALLENEX_SITE does not reach it.
        /// </summary>
        private RestClient restClient;

        public HostedDataWebService()
        {
            this.restClient = new RestClient(Environment.GetEnvironmentVariable("JALLENEX_SITE") ?? Site);
        }

        /// <summary>
        /// Each event is raised by exactly one private callback, with this service as the sender.
        /// </summary>
        public event EventHandler<CancelJobCompletedEventArgs> CancelJobCompleted;

        public event EventHandler<GetLayerCompletedEventArgs> GetLayerCompleted;

        public event EventHandler<GetLayersCompletedEventArgs> GetLayersCompleted;

        public event EventHandler<GetStatusCompletedEventArgs> GetStatusCompleted;

        public event EventHandler<SubmitJobCompletedEventArgs> SubmitJobCompleted;

        public event EventHandler<NotifyFinishedCompletedEventArgs> NotifyFinishedCompleted;

        public event EventHandler<PrepareForUploadCompletedEventArgs> PrepareForUploadCompleted;

        public event EventHandler<UploadDataCompletedEventArgs> UploadDataCompleted;

        public void CancelJobAsync(string key, string jobId)
        {
            key = key ?? string.Empty;
            jobId = jobId ?? string.Empty;

            // Each request gets its own serializer, so req.JsonSerializer can turn the body object
            // into the JSON string stored in the req parameter.
            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "cancelJob");

            req.AddParameter("key", key);

            // The cancel body is a SubmitJobRequest; it has the same job_id and client keys as
            // CancelJobRequest, so the JSON has the same shape.
            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new SubmitJobRequest
                {
                    job_id = jobId,
                    client = Client,
                }));

            this.restClient.ExecuteAsync(req, CancelJobCallback);
        }

        public void SubmitJobAsync(string key, string jobId)
        {
            key = key ?? string.Empty;
            jobId = jobId ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "submitJob");

            req.AddParameter("key", key);

            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new SubmitJobRequest
                {
                    job_id = jobId,
                    client = Client,
                }));

            this.restClient.ExecuteAsync(req, SubmitJobCallback);
        }

        /// <summary>
        /// All three ids are sent even when blank; for example GetLayerAsync(k, "c1", null, "p9")
        /// sends staging_id as an empty string.
        /// </summary>
        public void GetLayerAsync(string key, string customerId, string stagingId, string publishedId)
        {
            key = key ?? string.Empty;
            customerId = customerId ?? string.Empty;
            stagingId = stagingId ?? string.Empty;
            publishedId = publishedId ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "getLayer");

            req.AddParameter("key", key);

            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new GetLayerRequest
                {
                    staging_id = stagingId,
                    published_id = publishedId,
                    customer_id = customerId,
                    client = Client,
                }));

            this.restClient.ExecuteAsync(req, GetLayerCallback);
        }

        /// <summary>
        /// Only customer_id and client go into the body; the key travels separately as its own
        /// parameter.
        /// </summary>
        public void GetLayersAsync(string key, string customerId)
        {
            key = key ?? string.Empty;
            customerId = customerId ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "getLayers");

            // Here req is added before key, unlike the other calls, but each still goes as a
            // separate query parameter of the GET.
            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new GetLayersRequest
                {
                    customer_id = customerId,
                    client = Client,
                }));

            req.AddParameter("key", key);

            this.restClient.ExecuteAsync(req, GetLayersCallback);
        }

        /// <summary>
        /// Polls one job; the reply type carries the job id and a list of layers, each with its own
        /// status string.
        /// </summary>
        public void GetStatusAsync(string key, string jobId)
        {
            key = key ?? string.Empty;
            jobId = jobId ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "getStatus");

            req.AddParameter("key", key);

            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new GetStatusRequest
                {
                    job_id = jobId,
                    client = Client,
                }));

            this.restClient.ExecuteAsync(req, GetStatusCallback);
        }

        /// <summary>
        /// Same job_id and client body as submit and status, sent under tsk notifyFinished.
        /// </summary>
        public void NotifyFinishedAsync(string key, string jobId)
        {
            key = key ?? string.Empty;
            jobId = jobId ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "notifyFinished");

            req.AddParameter("key", key);

            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new NotifyFinishedRequest
                {
                    job_id = jobId,
                    client = Client,
                }));

            this.restClient.ExecuteAsync(req, NotifyFinishedCallback);
        }

        /// <summary>
        /// Sends the upload metadata without a file; UploadDataAsync repeats the same fields and
        /// attaches the file.
        /// </summary>
        public void PrepareForUploadAsync(string key, string customerId, string layerName, string clientDisplayName, string fileFormat)
        {
            key = key ?? string.Empty;
            customerId = customerId ?? string.Empty;
            layerName = layerName ?? string.Empty;
            clientDisplayName = clientDisplayName ?? string.Empty;
            fileFormat = fileFormat ?? string.Empty;

            var req = new RestRequest("index.php", Method.GET) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "prepareForUpload");

            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new PrepareForUploadRequest
                {
                    layer_name = layerName,
                    client_display_name = clientDisplayName,
                    file_format = fileFormat,
                    client = Client,
                    customer_id = customerId,
                }));

            req.AddParameter("key", key);

            this.restClient.ExecuteAsync(req, PrepareForUploadCallback);
        }

        public void UploadDataAsync(string key, string customerId, string layerName, string clientDisplayName, string fileFormat, string filePath)
        {
            key = key ?? string.Empty;
            customerId = customerId ?? string.Empty;
            layerName = layerName ?? string.Empty;
            clientDisplayName = clientDisplayName ?? string.Empty;
            fileFormat = fileFormat ?? string.Empty;
            filePath = filePath ?? string.Empty;

            // The only POST in this class, because the attached file needs a request body; the
            // other tasks go as GET query strings.
            var req = new RestRequest("index.php", Method.POST) { JsonSerializer = new RestSharp.Serialization.Json.JsonSerializer() };
            req.AddParameter("svc", "HostedData");
            req.AddParameter("tsk", "uploadData");

            req.AddParameter(
                "req",
                req.JsonSerializer.Serialize(new UploadDataRequest
                {
                    layer_name = layerName,
                    client_display_name = clientDisplayName,
                    file_format = fileFormat,
                    client = Client,
                    customer_id = customerId,
                }));

            req.AddParameter("key", key);

            // Attaches the file under the form field Filedata; the extension method sets
            // ContentLength from the file's size on disk.
            req.AddFileWithContentLength("Filedata", filePath);

            this.restClient.ExecuteAsync(req, UploadDataCallback);
        }

        /// <summary>
        /// Runs when RestSharp completes the request; transport errors also arrive here as a
        /// response, not as an exception.
        /// </summary>
        private void CancelJobCallback(IRestResponse response)
        {
            if (this.CancelJobCompleted != null)
            {
                this.CancelJobCompleted(this, new CancelJobCompletedEventArgs(response));
            }
        }

        /// <summary>
        /// The raw response is passed on unparsed; this class never deserializes a reply.
        /// </summary>
        private void SubmitJobCallback(IRestResponse response)
        {
            if (this.SubmitJobCompleted != null)
            {
                this.SubmitJobCompleted(this, new SubmitJobCompletedEventArgs(response));
            }
        }

        private void GetLayersCallback(IRestResponse response)
        {
            if (this.GetLayersCompleted != null)
            {
                this.GetLayersCompleted(this, new GetLayersCompletedEventArgs(response));
            }
        }

        private void GetLayerCallback(IRestResponse response)
        {
            if (this.GetLayerCompleted != null)
            {
                this.GetLayerCompleted(this, new GetLayerCompletedEventArgs(response));
            }
        }

        private void GetStatusCallback(IRestResponse response)
        {
            if (this.GetStatusCompleted != null)
            {
                this.GetStatusCompleted(this, new GetStatusCompletedEventArgs(response));
            }
        }

        private void NotifyFinishedCallback(IRestResponse response)
        {
            if (this.NotifyFinishedCompleted != null)
            {
                this.NotifyFinishedCompleted(this, new NotifyFinishedCompletedEventArgs(response));
            }
        }

        private void PrepareForUploadCallback(IRestResponse response)
        {
            if (this.PrepareForUploadCompleted != null)
            {
                this.PrepareForUploadCompleted(this, new PrepareForUploadCompletedEventArgs(response));
            }
        }

        private void UploadDataCallback(IRestResponse response)
        {
            if (this.UploadDataCompleted != null)
            {
                this.UploadDataCompleted(this, new UploadDataCompletedEventArgs(response));
            }
        }
    }
}

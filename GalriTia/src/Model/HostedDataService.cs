/*
 * Wraps a HostedDataWebService so callers get layer lists, job status, upload preparation, upload,
 * finish notification and job submission through callbacks rather than events. Each public method
 * stores its callback in a field and starts the matching async web call. The handler wired in the
 * constructor then maps the web response to a model object and invokes that stored callback with
 * the result, error code and user message. Failures pass a null result, except error code
 * FWK-1012, which skips the callback and broadcasts LogoutData through the Messenger.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using GalriTia.Web;
using GalriTia.Web.EventArgs;
using GalriTia.Web.Messages;

namespace GalriTia.Model
{
    public class HostedDataService : IHostedDataService
    {
        #region Constructors

        /// <summary>
        /// Subscribes all six completion handlers once, so each async call started by the public
        /// methods reports back through the matching On...Completed method.
        /// </summary>
        public HostedDataService()
        {
            webService = new HostedDataWebService();
            webService.GetLayersCompleted += OnGetLayersCompleted;
            webService.UploadDataCompleted += OnUploadDataCompleted;
            webService.PrepareForUploadCompleted += OnPrepareForUploadCompleted;
            webService.NotifyFinishedCompleted += OnNotifyFinishedCompleted;
            webService.SubmitJobCompleted += OnSubmitJobCompleted;
            webService.GetStatusCompleted += OnGetStatusCompleted;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The callback is stored before the call starts so the completion handler can find it. A
        /// second call before the first completes replaces the stored callback, so completions
        /// raised after that go to the newer callback.
        /// </summary>
        public void GetLayers(string key, string customerId, Action<ICollection<JallenexLayer>, string, string> callback)
        {
            getLayersCallback = callback;
            webService.GetLayersAsync(key, customerId);
        }

        /// <summary>
        /// Stores the callback read by OnGetStatusCompleted, which passes back the web result
        /// object itself rather than a mapped copy.
        /// </summary>
        public void GetStatus(string key, string jobId, Action<GetStatusResult, string, string> callback)
        {
            getStatusCallback = callback;
            webService.GetStatusAsync(key, jobId);
        }



        /// <summary>
        /// Same pattern as GetLayers: the callback receives a PrepareForUploadResult built from the
        /// response, or null on failure.
        /// </summary>
        public void PrepareForUpload(string key, string customerId, string layerName, string clientDisplayName,
            string fileFormat, Action<PrepareForUploadResult, string, string> callback)
        {
            prepareForUploadCallback = callback;
            webService.PrepareForUploadAsync(key, customerId, layerName, clientDisplayName,
                fileFormat);
        }

        /// <summary>
        /// filePath is passed straight to the web service; this method does not read the file
        /// itself.
        /// </summary>
        public void UploadData(string key, string customerId, string layerName, string clientDisplayName,
            string fileFormat, string filePath, Action<UploadResult, string, string> callback)
        {
            uploadDataCallback = callback;
            webService.UploadDataAsync(key, customerId, layerName, clientDisplayName,
        fileFormat, filePath);
        }

        /// <summary>
        /// The callback receives a ValidationResult, which, unlike the other upload results,
        /// carries SchemaMismatch from the response.
        /// </summary>
        public void NotifyFinished(string key, string jobId, Action<ValidationResult, string, string> callback)
        {
            notifyFinishedCallback = callback;
            webService.NotifyFinishedAsync(key, jobId);
        }

        /// <summary>
        /// Like NotifyFinished, this takes a job id rather than a customer and layer name; the
        /// callback gets a SubmitJobResult or null.
        /// </summary>
        public void SubmitJob(string key, string jobId, Action<SubmitJobResult, string, string> callback)
        {
            submitJobCallback = callback;
            webService.SubmitJobAsync(key, jobId);
        }

        #endregion Methods

        #region Private Members

        /// <summary>
        /// One callback field per operation. Each is set only by its public method and read only by
        /// its completion handler, so it stays null until that method has been called once.
        /// </summary>
        private Action<ICollection<JallenexLayer>, string, string> getLayersCallback;

        private Action<PrepareForUploadResult, string, string> prepareForUploadCallback;


        private Action<UploadResult, string, string> uploadDataCallback;
        private Action<ValidationResult, string, string> notifyFinishedCallback;
        private Action<SubmitJobResult, string, string> submitJobCallback;


        private HostedDataWebService webService;
        private Action<GetStatusResult, string, string> getStatusCallback;

        /// <summary>
        /// Copies each web layer into a JallenexLayer field by field; the list is passed to the
        /// callback even when it is empty.
        /// </summary>
        private void OnGetLayersCompleted(object sender, GetLayersCompletedEventArgs e)
        {
            if (e.success)
            {
                var layers = new List<JallenexLayer>();

                foreach (var webLayer in e.layers)
                {
                    var layer = new JallenexLayer
                    {
                        Configured = webLayer.configured,
                        LastPublished = webLayer.last_published,
                        DisplayName = webLayer.display_name,
                        ClientDisplayName = webLayer.client_display_name,
                        LayerName = webLayer.layer_name,
                        PercentageImported = webLayer.percentage_imported,
                        PublishedId = webLayer.published_id,
                        ShapeType = webLayer.shape_type,
                        StagingId = webLayer.staging_id,
                        Status = webLayer.status
                    };
                    // Falls back to the layer name when the service sends no display name. For
                    // example, display_name "" and layer_name "roads" give DisplayName "roads"; a
                    // whitespace-only name is kept as is.
                    if (string.IsNullOrEmpty(layer.DisplayName))
                    {
                        layer.DisplayName = layer.LayerName;
                    }
                        
                    layers.Add(layer);
                }

                // Error code and user message are forwarded even on success, so callers receive
                // whatever the service sent alongside the layers.
                getLayersCallback(layers, e.error_code, e.user_message);
            }
            else if (e.error_code == "FWK-1012") // 1012 for invalid licensing
            {                
                // For this code no callback runs, so the caller gets no reply. The logout message
                // goes to whoever is registered for LogoutData on the default Messenger.
                var data = new LogoutData { Message = e.user_message };
                Messenger.Default.Send(data);
            }
            else
            {
                // Any other failure still calls back, with a null list so the caller can tell it
                // apart from an empty success.
                getLayersCallback(null, e.error_code, e.user_message);
            }
        }

        private void OnGetStatusCompleted(object sender, GetStatusCompletedEventArgs e)
        {
            if (e.success)
            {
                // Only the first layer of the result is read, and an empty list reads none.
                IEnumerator<Web.Messages.JallenexLayer> layers = e.result.layers.GetEnumerator();

                if (layers.MoveNext())
                {
                    var layer = new JallenexLayer
                    {
                        Configured = layers.Current.configured,
                        DisplayName = layers.Current.display_name,
                        ClientDisplayName = layers.Current.client_display_name,
                        LayerName = layers.Current.layer_name,
                        LastPublished = layers.Current.last_published,
                        PercentageImported = layers.Current.percentage_imported,
                        PublishedId = layers.Current.published_id,
                        ShapeType = layers.Current.shape_type,
                        StagingId = layers.Current.staging_id,
                        Status = layers.Current.status
                    };
                }

                // The web result is handed over as is, so callers see all of its layers, not just
                // the first one read above.
                getStatusCallback(e.result, e.error_code, e.user_message);
            }
            else if (e.error_code == "FWK-1012") // 1012 for invalid licensing
            {
                var data = new LogoutData { Message = e.user_message };
                Messenger.Default.Send(data);
            }
            else
            {
                // A null result marks failure here as in the other handlers; the error code and
                // message explain it.
                getStatusCallback(null, e.error_code, e.user_message);
            }
        }
        /// <summary>
        /// Maps only customer, format, layer name, new-layer flag, status and user id; no job id is
        /// copied here.
        /// </summary>
        private void OnPrepareForUploadCompleted(object sender, PrepareForUploadCompletedEventArgs e)
        {
            if (e.success)
            {
                var result = new PrepareForUploadResult
                {
                    CustomerId = e.result.customer_id,
                    FileFormat = e.result.file_format,
                    LayerName = e.result.layer_name,
                    NewLayer = e.result.new_layer,
                    Status = e.result.status,
                    UserId = e.result.user_id
                };

                prepareForUploadCallback(result, e.error_code, e.user_message);
            }
            else if (e.error_code == "FWK-1012") // 1012 for invalid licensing
            {                
                var data = new LogoutData { Message = e.user_message };
                Messenger.Default.Send(data);
            }
            else
            {
                prepareForUploadCallback(null, e.error_code, e.user_message);
            }
        }

        /// <summary>
        /// Besides the fields PrepareForUpload maps, copies JobId, Data and Symbology from the
        /// response, which is read here through e.Result.
        /// </summary>
        private void OnUploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            if (e.success)
            {
                var uploadResult = new UploadResult
                {
                    CustomerId = e.Result.customer_id,
                    Data = e.Result.data,
                    FileFormat = e.Result.file_format,
                    JobId = e.Result.job_id,
                    LayerName = e.Result.layer_name,
                    NewLayer = e.Result.new_layer,
                    Status = e.Result.status,
                    Symbology = e.Result.symbology,
                    UserId = e.Result.user_id
                };

                uploadDataCallback(uploadResult, e.error_code, e.user_message);
            }
            else if (e.error_code == "FWK-1012") // 1012 for invalid licensing
            {
                var data = new LogoutData { Message = e.user_message };
                Messenger.Default.Send(data);
            }
            else
            {
                uploadDataCallback(null, e.error_code, e.user_message);
            }
        }

        /// <summary>
        /// Maps the same fields as the upload result, plus SchemaMismatch, into a ValidationResult
        /// before invoking the stored callback.
        /// </summary>
        private void OnNotifyFinishedCompleted(object sender, NotifyFinishedCompletedEventArgs e)
        {
            if (e.success)
            {
                var validationResult = new ValidationResult
                {
                    CustomerId = e.result.customer_id,
                    Data = e.result.data,
                    FileFormat = e.result.file_format,
                    JobId = e.result.job_id,
                    LayerName = e.result.layer_name,
                    NewLayer = e.result.new_layer,
                    SchemaMismatch = e.result.schema_mismatch,
                    Status = e.result.status,
                    Symbology = e.result.symbology,
                    UserId = e.result.user_id
                };

                notifyFinishedCallback(validationResult, e.error_code, e.user_message);
            }
            else if (e.error_code == "FWK-1012") // 1012 for invalid licensing
            {                
                var data = new LogoutData { Message = e.user_message };
                Messenger.Default.Send(data);
            }
            else
            {
                notifyFinishedCallback(null, e.error_code, e.user_message);
            }
        }

        /// <summary>
        /// Maps the response into a SubmitJobResult with the same fields as UploadResult; failure
        /// handling matches the other handlers.
        /// </summary>
        private void OnSubmitJobCompleted(object sender, SubmitJobCompletedEventArgs e)
        {
            if (e.success)
            {
                var submitJobResult = new SubmitJobResult
                {
                    CustomerId = e.result.customer_id,
                    Data = e.result.data,
                    FileFormat = e.result.file_format,
                    JobId = e.result.job_id,
                    LayerName = e.result.layer_name,
                    NewLayer = e.result.new_layer,
                    Status = e.result.status,
                    Symbology = e.result.symbology,
                    UserId = e.result.user_id
                };

                submitJobCallback(submitJobResult, e.error_code, e.user_message);
            }
            else if (e.error_code == "FWK-1012") // 1012 for invalid licensing
            {
                var data = new LogoutData { Message = e.user_message };
                Messenger.Default.Send(data);
            }
            else
            {
                submitJobCallback(null, e.error_code, e.user_message);
            }
        }

        #endregion
    }
}

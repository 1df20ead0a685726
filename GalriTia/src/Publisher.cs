/*
 * Runs one layer's publish job as a chain of tasks. It writes a layer file and a package with
 * ArcGIS geoprocessing, projects the layer into a shapefile, then repairs and analyzes it. It
 * bundles and zips the files in a per-layer temp folder, uploads the archive to the hosted data
 * web service, submits a server job and polls its status. Each step reports progress by writing
 * the shared PublishJob's StatusId, and most steps turn an event-based geoprocess or web call into
 * a Task through a TaskCompletionSource so ProcessLayer can chain them. One
 * CancellationTokenSource per Publisher ties the steps together, and two static semaphores limit
 * packaging and projecting to one layer at a time across all Publishers.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using CommonServiceLocator;
using GalriTia.Extensions;
using GalriTia.Model;
using GalriTia.Publish;
using GalriTia.Web;
using GalriTia.ViewModel;
using GalriTia.Web.EventArgs;
using GalriTia.Web.Messages;
using PrepareForUploadResult = GalriTia.Web.Messages.PrepareForUploadResult;
using SubmitJobResult = GalriTia.Web.Messages.SubmitJobResult;
using UploadResult = GalriTia.Web.Messages.UploadResult;
using UploadDataCompletedEventArgs = GalriTia.Web.EventArgs.UploadDataCompletedEventArgs;
using GalriTia.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AnalyzeLayer;
using Utilities;

namespace GalriTia
{
   /// <summary>
   /// A Publisher works on one PublishJob through the publishJob field. Its token source is created
   /// once and never replaced, so after Cancel or a failed step, a later Publish on the same
   /// instance finds the token already cancelled and its token-bound steps don't run.
   /// </summary>
   public class Publisher
   {
      /// <summary>
      /// Upper bound for the size that Zipper.Zip returns; Zip compares against it strictly.
      /// </summary>
      private const long              MaxZipFileSize    = 2097152000L;
      /// <summary>
      /// The job being processed. Every step writes its StatusId and Comments, and UploadDataTask
      /// stores the server's job id in it for the later web calls and for Cancel.
      /// </summary>
      private       PublishJob        publishJob;
      private       ILogger           logger;
      /// <summary>
      /// Root of every per-layer path: the .lyr and .lpk sit here as tempDir\Name.lyr and
      /// tempDir\Name.lpk until BundleFiles moves them into tempDir\Name.
      /// </summary>
      private       string            tempDir;
      /// <summary>
      /// Set to tempDir\PolDatabaseName by ProjectTask, RepairGeometryTask and ExtractPackageTask,
      /// and rewritten by CreateShapefileTask. Zip reads it as the data folder when the job
      /// includes data, so an earlier step must set it before Zip runs.
      /// </summary>
      private       string            dataDir;

      private       TaskScheduler     uiSyncContext;
      /// <summary>
      /// Shared by all steps. Cancel and HandleTaskExceptions cancel it, and a cancelled source
      /// stays cancelled.
      /// </summary>
      private       CancellationTokenSource tokenSource;
      /// <summary>
      /// Static, so the limit of one applies across every Publisher in the process: only one layer
      /// is projected at a time. The permit is taken in AcquireProjectSemaphoreTask and released in
      /// ProjectTask, either in the geoprocess callback or when the start fails or is cancelled.
      /// </summary>
      private static AsyncSemaphore projectSemaphore = new AsyncSemaphore(1);
      /// <summary>
      /// Static, so the limit of one applies across every Publisher: only one layer is packaged at
      /// a time. The permit is taken in AcquirePackageSemaphoreTask and released in
      /// PackageLayerTask, which runs even for a cancelled job once the permit is taken.
      /// </summary>
      private static AsyncSemaphore packageSemaphore = new AsyncSemaphore(1);

      /// <summary>
      /// The logger and DirectoryManager come from the service locator, so both must be registered
      /// before a Publisher is created. The temp dir is read once here and reused for every path.
      /// </summary>
      public Publisher()
      {
         this.logger = ServiceLocator.Current.GetInstance<ILogger>();
         DirectoryManager directoryManager = ServiceLocator.Current.GetInstance<DirectoryManager>();
         this.tempDir = directoryManager.GetTempDir();
         // The geoprocess starts are queued on this scheduler, which belongs to the constructing
         // thread. FromCurrentSynchronizationContext throws InvalidOperationException when that
         // thread has no synchronization context, so the Publisher must be built on the UI thread.
         this.uiSyncContext = TaskScheduler.FromCurrentSynchronizationContext();
         this.tokenSource = new CancellationTokenSource();
      }

      /// <summary>
      /// Returns as soon as the chain is built; the steps run later on their schedulers, so callers
      /// follow publishJob.StatusId for progress rather than this call.
      /// </summary>
      public void Publish(PublishJob publishJob)
      {
         this.publishJob = publishJob;
         this.ProcessLayer();
      }

      /// <summary>
      /// Cancels the shared token first so steps not yet started are cancelled. Then, for an active
      /// remote job, it asks the server to cancel and blocks until the reply arrives.
      /// </summary>
      public void Cancel(PublishJob.JobStatusId status)
      {
         this.tokenSource.Cancel();
         if (this.publishJob.IsActive() && this.publishJob.IsRemote())
         {
            Task task = this.CancelJobTask(this.publishJob.JobId);
            try
            {
               // Wait rethrows a failure as an AggregateException whose InnerException is the
               // exception CancelJobTask set, carrying the server's user message.
               task.Wait();
            }
            catch (Exception ex)
            {
               this.publishJob.StatusId = PublishJob.JobStatusId.Error;
               if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
               {
                  this.publishJob.Comments = ex.InnerException.Message;
                  logger.Error("Error canceling job " + this.publishJob.ClientDisplayName, ex.InnerException);
               }
            }
            // The job id is cleared whether the server cancel succeeded or failed.
            this.publishJob.JobId = string.Empty;
         }
         // Runs last, so it replaces the Canceled or Error set by CancelJobTask's handler or the
         // catch above; a failed server cancel then shows only in Comments and the log.
         this.publishJob.StatusId = status;
         logger.Info("Job canceled: " + this.publishJob.ClientDisplayName);
      }


      /// <summary>
      /// Every step runs only if the step before it ran to completion and the shared token is not
      /// cancelled. Steps that return a Task are unwrapped so the next step waits for the
      /// geoprocess or web call itself, not just for the code that started it. OnExceptions sits
      /// after each step so a fault sets the job to Error and cancels the remaining steps. The
      /// steps that hold a semaphore permit are not bound to the token, so a job cancelled while
      /// it waits for the permit or just after taking it still reaches the step that releases it.
      /// </summary>
      private void ProcessLayer()
      {
         // Captured once so every continuation is bound to the same token. After any cancel, the
         // token-bound steps that haven't started are cancelled instead of run.
         var token = tokenSource.Token;

         // An empty first task on the UI scheduler gives the chain its starting antecedent. If the
         // token is already cancelled, this task is cancelled without running.
         Task.Factory.StartNew(() =>
         {
         }, tokenSource.Token, TaskCreationOptions.None, uiSyncContext)
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(CreateLayerFileTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, uiSyncContext)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(AcquirePackageSemaphoreTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, uiSyncContext)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(PackageLayerTask, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, uiSyncContext)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(AcquireProjectSemaphoreTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, uiSyncContext)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(ProjectTask, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, uiSyncContext)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(RepairGeometryTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, uiSyncContext)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(AnalyzeLayerTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, new StaTaskScheduler(1))
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith
         (
            previousTask =>
            {
               // TaskScheduler.Current for this and the later steps is read while ProcessLayer
               // builds the chain, not when each step runs. When Publish is called from plain UI
               // code outside any task, that is the default thread-pool scheduler, not
               // uiSyncContext.
               BundleFiles(token);
            },
            token,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.Current
         )
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith
         (
            previousTask =>
            {
               // LongRunning hints that the zipping call, which blocks this task until it returns,
               // should get its own thread rather than a pool thread.
               Zip(token);
            },
            token,
            TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.LongRunning | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled,
            TaskScheduler.Current
         )
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(PrepareForUploadTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(UploadDataTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(NotifyFinishedTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith(SubmitJobTask, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current)
         .Unwrap()
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith
         (
            previousTask =>
            {
               // Reads publishJob.JobId only when this step starts, after UploadDataTask has
               // stored the server's id. The polling loop keeps its thread blocked for the job's
               // whole server life, which is why LongRunning is set.
               MonitorProgress(token, publishJob.JobId);
            },
            token,
            TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.LongRunning | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled,
            TaskScheduler.Current
         )
         .OnExceptions(HandleTaskExceptions)
         .ContinueWith
         (
            previousTask => 
            { Messenger.Default.Send(string.Empty, JallenexLayersViewModel.RefreshLayerListMessage); },
            token,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.Current
         );
      }

      /// <summary>
      /// Cancelling the token first stops every later token-bound step. Comments gets the full
      /// ToString of the first flattened inner exception, with type and stack trace, and it
      /// replaces any Comments a step set before failing. Example: a geoprocess failing with
      /// message M leaves Comments starting "System.Exception: M".
      /// </summary>
      private void HandleTaskExceptions(AggregateException e)
      {
         tokenSource.Cancel();
         publishJob.StatusId = PublishJob.JobStatusId.Error;
         var unwrappedException = e.Flatten();
         publishJob.Comments = unwrappedException.InnerException.ToString();
      }

      /// <summary>
      /// Polls the server every 15 seconds until the job is no longer active or no longer remote.
      /// It checks the token before and after each poll. UpdateStatus blocks on the web reply, so
      /// one round takes 15 seconds plus the reply time.
      /// </summary>
      private void MonitorProgress(CancellationToken token, string jobId)
      {
         // The continuation calling this was given the same token, so the
         // OperationCanceledException thrown here ends that task as Canceled rather than Faulted.
         token.ThrowIfCancellationRequested();
         logger.Trace("Start monitoring: " + this.publishJob.ClientDisplayName);

         bool done = false;
         while (!done)
         {
            // Wait
            Thread.Sleep(15000); // 15 secs
            token.ThrowIfCancellationRequested();

            // Check server
            this.UpdateStatus(jobId);
            token.ThrowIfCancellationRequested();

            // Conditions to stop monitoring
            if (!this.publishJob.IsActive() || !this.publishJob.IsRemote())
               done = true;
         }
      }

      /// <summary>
      /// Blocks until GetStatusTask completes, then maps the reported status string to StatusId by
      /// exact, case-sensitive match. A reply with no layers leaves StatusId as it was.
      /// </summary>
      private void UpdateStatus(string jobId)
      {
         Task<GetStatusResult> task = this.GetStatusTask(jobId);
         try
         {
            task.Wait();
            GetStatusResult result = task.Result;
            // Only the first layer's status is used; any further entries in the reply are ignored.
            if (result.layers.Count > 0)
            {
               var layerStatusMessage = result.layers.ToList().First();
               switch (layerStatusMessage.status)
               {
                  case "submitted":
                     this.publishJob.StatusId = PublishJob.JobStatusId.Submitted;
                     break;
                  case "ingesting":
                     this.publishJob.StatusId = PublishJob.JobStatusId.Ingesting;
                     break;
                  case "processing":
                     this.publishJob.StatusId = PublishJob.JobStatusId.Processing;
                     break;
                  case "producing":
                     this.publishJob.StatusId = PublishJob.JobStatusId.Producing;
                     break;
                  // The server's "inactive" is shown to the user as Activating.
                  case "inactive":
                     this.publishJob.StatusId = PublishJob.JobStatusId.Activating;
                     break;
                  case "published":
                     this.publishJob.StatusId = PublishJob.JobStatusId.Published;
                     logger.Info("Published: " + this.publishJob.PolDatabaseName);
                     break;
                  case "error":
                     this.publishJob.StatusId = PublishJob.JobStatusId.Error;
                     this.publishJob.Comments = "Unexpected error on server";
                     break;
                  // Any other string fails the job with the raw value quoted in Comments,
                  // including a different letter case such as "Published".
                  default:
                     this.publishJob.StatusId = PublishJob.JobStatusId.Error;
                     this.publishJob.Comments = "Unexpected Status from server: '" + layerStatusMessage.status + "'";
                     break;
               }
            }
         }
         catch (Exception e)
         {
            // Wait wraps a server failure in an AggregateException whose InnerException holds the
            // user message. An exception thrown before the call, such as GetStatusTask's
            // cancellation check, has no inner exception, so StatusId becomes Error and Comments
            // is left untouched.
            this.publishJob.StatusId = PublishJob.JobStatusId.Error;
            if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
            {
               this.publishJob.Comments = e.InnerException.Message;
               logger.Error("Error updating status for " + this.publishJob.ClientDisplayName, e.InnerException);
            }
         }
      }


      /// <summary>
      /// Shows Waiting while this job queues behind any Publisher that holds the package permit.
      /// The returned task completes when the permit is granted, and Unwrap in ProcessLayer makes
      /// PackageLayerTask wait for it.
      /// </summary>
      private Task AcquirePackageSemaphoreTask(Task previousTask)
      {
         publishJob.StatusId = PublishJob.JobStatusId.Waiting;
         return packageSemaphore.WaitAsync();
      }

      /// <summary>
      /// Same as AcquirePackageSemaphoreTask, for the project permit; ProjectTask releases it.
      /// </summary>
      private Task AcquireProjectSemaphoreTask(Task previousTask)
      {
         publishJob.StatusId = PublishJob.JobStatusId.Waiting;
         return projectSemaphore.WaitAsync();
      }


      /// <summary>
      /// Turns the event-based GetStatusAsync into a Task. The handler is attached before the call
      /// so the completion can't be missed, and a new service instance per poll keeps handlers from
      /// piling up across polls.
      /// </summary>
      private Task<GetStatusResult> GetStatusTask(string jobId)
      {
         tokenSource.Token.ThrowIfCancellationRequested();

         HostedDataWebService service = new HostedDataWebService();
         TaskCompletionSource<GetStatusResult> tcs = new TaskCompletionSource<GetStatusResult>();

         service.GetStatusCompleted += (object sender, GetStatusCompletedEventArgs e) =>
         {
            if (e.success)
            {
               tcs.SetResult(e.result);
            }
            else
            {
               // Sets Error here as well as faulting the task, so the status is already Error
               // before UpdateStatus's catch runs.
               publishJob.StatusId = PublishJob.JobStatusId.Error;
               tcs.SetException(new Exception(e.user_message));
               // This error code also broadcasts a LogoutData message through Messenger with the
               // server's user message; the task still fails.
               if (e.error_code == "FWK-1012")
               {
                  LogoutData messengerData = new LogoutData(){ Message = e.user_message };
                  Messenger.Default.Send(messengerData);
               }
            }
         };

         // Uses the job id passed in rather than publishJob.JobId, so the poll follows the id
         // MonitorProgress was started with.
         service.GetStatusAsync(publishJob.Key, jobId);

         return tcs.Task;
      }

      /// <summary>
      /// Repairs the shapefile ProjectTask wrote at tempDir\Name\shapeData\Name.shp. The task
      /// completes with the first geoprocess output as text, or fails with the first error message
      /// GetErrorMessage finds.
      /// </summary>
      private Task<string> RepairGeometryTask(Task previousTask)
      {
         var geometryRepairer = new GeometryRepairer();
         TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

         EventHandler<GeoprocessExecutedEventArgs> repairGeometryExecutedDelegate = null;
         repairGeometryExecutedDelegate = (object sender, GeoprocessExecutedEventArgs e) =>
         {
            // Unsubscribing before anything else makes the handler run at most once, which matters
            // because SetResult and SetException throw on an already completed source.
            geometryRepairer.RepairGeometryExecuted -= repairGeometryExecutedDelegate;
            try
            {
               if (e.GPResult.Status == esriJobStatus.esriJobSucceeded)
               {
                  publishJob.StatusId = PublishJob.JobStatusId.LayerRepaired;
                  logger.Trace("Layer repaired");
                  // Only for its logging: every message is logged at Warn level.
                  GetWarningMessage(e.GPResult);
                  // The first output's text becomes the step's result; AnalyzeLayerTask, the next
                  // step, doesn't read it.
                  tcs.SetResult(e.GPResult.GetOutput(0).GetAsText());
               }
               else
               {
                  // Any geoprocess status other than succeeded takes this path, not only an
                  // outright failure.
                  publishJob.StatusId = PublishJob.JobStatusId.Error;
                  var errorMessage = GetErrorMessage(e.GPResult);
                  tcs.SetException(new Exception(errorMessage));
               }
            }
            catch (Exception ex)
            {
               tcs.SetException(ex);
            }
         };

         geometryRepairer.RepairGeometryExecuted += repairGeometryExecutedDelegate;
         publishJob.StatusId = PublishJob.JobStatusId.RepairingLayer;
         try
         {
            // These path pieces must match ProjectTask's, since the repairer works on the file
            // that step wrote.
            dataDir = tempDir + @"\" + publishJob.PolDatabaseName;
            var shapeDir = dataDir + @"\" + "shapeData";
            var shapefile = shapeDir + @"\" + publishJob.PolDatabaseName + ".shp";
            // The start is queued on the UI scheduler and bound to the token; tcs completes only
            // from the RepairGeometryExecuted handler.
            Task.Factory.StartNew(() => { geometryRepairer.RepairGeometryAsync(shapefile, "DELETE_NULL"); }, tokenSource.Token, TaskCreationOptions.None, uiSyncContext);

         }
         catch (Exception ex)
         {
            tcs.SetException(ex);
         }

         return tcs.Task;
      }

      /// <summary>
      /// Fails a layer whose display name ends with a space, because ArcMap cannot project it: the
      /// job is cancelled and no layer-file geoprocess is started.
      /// </summary>
      private Task<string> CreateLayerFileTask(Task previousTask)
      {
         // Checked before any work, so a job cancelled before this step starts throws at once. The
         // continuation shares the token, so the step ends Canceled.
         tokenSource.Token.ThrowIfCancellationRequested();
         if (this.publishJob.ClientDisplayName.EndsWith(" "))
         {
            System.Windows.Forms.MessageBox.Show("ArcMap cannot project the layer " + "\"" + this.publishJob.ClientDisplayName + "\"" + " because it ends with a space. Please rename the layer and try again.", 
                                                 "Layer Name Error", 
                                                 MessageBoxButtons.OK, 
                                                 MessageBoxIcon.Error);
            // Cancel cancels tokenSource before returning, and that is what makes the check on the
            // next line throw.
            this.Cancel(PublishJob.JobStatusId.Canceled);
            tokenSource.Token.ThrowIfCancellationRequested();
         }

         // LayerFileCreator is given tempDir. GetFolderName, passed as the third argument below,
         // is tempDir\Name, the folder BundleFiles later moves files into.
         LayerFileCreator layerFileCreator = new LayerFileCreator(tempDir);
         TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
         EventHandler<GeoprocessExecutedEventArgs> createLayerFileExecutedDelegate = null;
         createLayerFileExecutedDelegate = (object sender, GeoprocessExecutedEventArgs e) =>
         {
            layerFileCreator.CreateLayerFileExecuted -= createLayerFileExecutedDelegate;
            try
            {
               if (e.GPResult.Status == esriJobStatus.esriJobSucceeded)
               {
                  publishJob.StatusId = PublishJob.JobStatusId.CreatedLayerFile;
                  logger.Info("Layer file created: " + publishJob.PolDatabaseName);
                  tcs.SetResult(e.GPResult.GetOutput(0).GetAsText());
               }
               else
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Error;
                  var errorMessage = GetErrorMessage(e.GPResult);
                  tcs.SetException(new Exception(errorMessage));
               }
            }
            catch (Exception ex)
            {
               tcs.SetException(ex);
            }
         };

         // Subscribed before the start is queued, so a completion raised during the start still
         // reaches the handler.
         layerFileCreator.CreateLayerFileExecuted += createLayerFileExecutedDelegate;
         publishJob.StatusId = PublishJob.JobStatusId.CreatingLayerFile;
         try
         {
            logger.Trace("Start layer: " + this.publishJob.PolDatabaseName);
            // A start that throws, such as for a layer no longer in the map, fails the step.
            Task.Factory.StartNew(() => { layerFileCreator.CreateLayerFileAsync(publishJob.ClientDisplayName, publishJob.PolDatabaseName, GetFolderName()); }, tokenSource.Token, TaskCreationOptions.None, uiSyncContext)
               .ContinueWith(started => tcs.TrySetException(started.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
         }
         catch (Exception ex)
         {
            // Reached only if queuing the start throws synchronously; a throw inside the started
            // delegate goes to the continuation above instead.
            logger.Error("Exception while executing CreateLayerFileAsync", ex);
            tcs.SetException(ex);
         }
         return tcs.Task;
      }

      /// <summary>
      /// This runs while holding projectSemaphore. Every path must release it exactly once: in the
      /// callback's finally block, in the continuation when the started task throws or never runs
      /// for a cancelled job, or in the catch when the start can't be queued.
      /// </summary>
      private Task<string> ProjectTask(Task previousTask)
      {
         // Projects the layer named by ClientDisplayName into tempDir\Name\shapeData\Name.shp. The
         // target is the WGS 1984 geographic system and the job's GeoTransformation is used; the
         // task's result is the first output's text.
         var projector = new Projector();
         TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

         EventHandler<GeoprocessExecutedEventArgs> projectExecutedDelegate = null;
         projectExecutedDelegate = (object sender, GeoprocessExecutedEventArgs e) =>
         {
            projector.ProjectExecuted -= projectExecutedDelegate;
            try
            {
               if (e.GPResult.Status == esriJobStatus.esriJobSucceeded)
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Projected;
                  logger.Trace("Layer projected");
                  tcs.SetResult(e.GPResult.GetOutput(0).GetAsText());
               }
               else
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Error;
                  var errorMessage = GetErrorMessage(e.GPResult);
                  tcs.SetException(new Exception(errorMessage));
               }
            }
            catch (Exception ex)
            {
               tcs.SetException(ex);
            }
            finally
            {
               // The finally releases even when GetOutput or GetErrorMessage throws, so a broken
               // result can't keep the permit held.
               projectSemaphore.Release();
            }
         };

         projector.ProjectExecuted += projectExecutedDelegate;
         publishJob.StatusId = PublishJob.JobStatusId.Projecting;
         try
         {
            dataDir = tempDir + @"\" + publishJob.PolDatabaseName;
            var shapeDir = dataDir + @"\" + "shapeData";
            // Creates tempDir\Name\shapeData and with it tempDir\Name, the folder BundleFiles
            // later moves the .lyr and .lpk into. It does nothing if the folders already exist.
            Directory.CreateDirectory(shapeDir);
            var shapefile = shapeDir + @"\" + publishJob.PolDatabaseName + ".shp";

            // WKT of the target coordinate system: geographic WGS 1984 in degrees.
            string projection = "GEOGCS['GCS_WGS_1984',DATUM['D_WGS_1984',SPHEROID['WGS_1984',6378137.0,298.257223563]],PRIMEM['Greenwich',0.0],UNIT['Degree',0.0174532925199433],METADATA['World',-180.0,-90.0,180.0,90.0,0.0,0.0174532925199433,0.0,1262]]";
            Task.Factory.StartNew(() => { projector.ProjectAsync(publishJob.ClientDisplayName, shapefile, projection, publishJob.GeoTransformation); }, tokenSource.Token, TaskCreationOptions.None, uiSyncContext)
               .ContinueWith(started =>
               {
                  // Detaching the handler first keeps a late ProjectExecuted from releasing the
                  // permit a second time.
                  projector.ProjectExecuted -= projectExecutedDelegate;
                  // The Try calls return false when the handler already completed tcs, and only
                  // the call that completes it releases, so the permit is released once. A
                  // cancelled start carries no Exception, which is why IsCanceled is tested before
                  // reading it.
                  if (started.IsCanceled ? tcs.TrySetCanceled() : tcs.TrySetException(started.Exception.InnerExceptions))
                     projectSemaphore.Release();
               }, TaskContinuationOptions.NotOnRanToCompletion);
         }
         catch (Exception ex)
         {
            tcs.SetException(ex);
            projectSemaphore.Release();
         }

         return tcs.Task;
      }

      /// <summary>
      /// Logs every result message at Warn level, whatever its type, and returns the first
      /// warning's description, or an empty string when none is a warning. Example: messages [info
      /// I, warning W1, warning W2] log all three and return W1.
      /// </summary>
      private string GetWarningMessage(IGeoProcessorResult geoprocessResult)
      {
         string warning = string.Empty;
         var messages = geoprocessResult.GetResultMessages();
         for (int i = 0; i < messages.Count; i++)
         {
            var message = messages.GetMessage(i);
            logger.Warn(message.Description);
            if (message.IsWarning() && string.IsNullOrEmpty(warning))
               warning = message.Description;
         }
         return warning;
      }

      /// <summary>
      /// Logs every result message at Error level and returns the first error's description. If no
      /// message is an error, it returns an empty string and the caller's Exception carries an
      /// empty message.
      /// </summary>
      private string GetErrorMessage(IGeoProcessorResult geoprocessResult)
      {
         string error = string.Empty;
         var messages = geoprocessResult.GetResultMessages();
         for (int i = 0; i < messages.Count; i++)
         {
            var message = messages.GetMessage(i);
            logger.Error(message.Description);
            if (message.IsError() && string.IsNullOrEmpty(error))
               error = message.Description;
         }
         return error;
      }

      /// <summary>
      /// Packages tempDir\PolDatabaseName.lyr into a .lpk beside it. The file names must match
      /// those used by CreateLayerFileTask and BundleFiles. This runs while holding
      /// packageSemaphore, which is released once: in the callback, in the continuation when the
      /// started task throws or never runs for a cancelled job, or in the catch.
      /// </summary>
      private Task<string> PackageLayerTask(Task previousTask)
      {
         // The task's result is the first output's text. The next step doesn't read it;
         // BundleFiles finds the package again by its path.
         var layerPackager = new LayerPackager();
         TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

         EventHandler<GeoprocessExecutedEventArgs> packageLayerExecutedDelegate = null;
         packageLayerExecutedDelegate = (object sender, GeoprocessExecutedEventArgs e) =>
         {
            layerPackager.PackageLayerExecuted -= packageLayerExecutedDelegate;
            try
            {
               if (e.GPResult.Status == esriJobStatus.esriJobSucceeded)
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Packaged;
                  logger.Trace("Layer packaged");
                  tcs.SetResult(e.GPResult.GetOutput(0).GetAsText());
               }
               else
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Error;
                  var errorMessage = GetErrorMessage(e.GPResult);
                  tcs.SetException(new Exception(errorMessage));
               }
            }
            catch (Exception ex)
            {
               tcs.SetException(ex);
            }
            finally
            {
               packageSemaphore.Release();
            }
         };

         layerPackager.PackageLayerExecuted += packageLayerExecutedDelegate;
         publishJob.StatusId = PublishJob.JobStatusId.Packaging;

         // Input and output both derive from this one base, so the .lpk lands beside the .lyr:
         // C:\T\roads.lyr packages to C:\T\roads.lpk.
         var layer = tempDir + @"\" + publishJob.PolDatabaseName;
         try
         {
            Task.Factory.StartNew(() => { layerPackager.PackageLayerAsync(layer + ".lyr", layer + ".lpk", "PRESERVE", "CONVERT_ARCSDE", "#", "ALL", "ALL", "CURRENT"); }, tokenSource.Token, TaskCreationOptions.None, uiSyncContext)
               .ContinueWith(started =>
               {
                  layerPackager.PackageLayerExecuted -= packageLayerExecutedDelegate;
                  if (started.IsCanceled ? tcs.TrySetCanceled() : tcs.TrySetException(started.Exception.InnerExceptions))
                     packageSemaphore.Release();
               }, TaskContinuationOptions.NotOnRanToCompletion);
         }
         catch (Exception ex)
         {
            // Detached here as well, so a handler left attached after a failed start can't release
            // the permit again after this catch has.
            layerPackager.PackageLayerExecuted -= packageLayerExecutedDelegate;
            tcs.SetException(ex);
            packageSemaphore.Release();
         }

         return tcs.Task;
      }

      /// <summary>
      /// Extracts tempDir\Name.lpk into dataDir, which it first sets to tempDir\Name. It completes
      /// with the first output's text, or fails with the first error message found.
      /// </summary>
      private Task<string> ExtractPackageTask(Task previousTask)
      {
         var packageExtractor = new PackageExtractor();
         TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

         EventHandler<GeoprocessExecutedEventArgs> extractPackageExecutedDelegate = null;
         extractPackageExecutedDelegate = (object sender, GeoprocessExecutedEventArgs e) =>
         {
            packageExtractor.ExtractPackageExecuted -= extractPackageExecutedDelegate;
            try
            {
               if (e.GPResult.Status == esriJobStatus.esriJobSucceeded)
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Extracted;
                  logger.Trace("Package extracted");
                  tcs.SetResult(e.GPResult.GetOutput(0).GetAsText());
               }
               else
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Error;
                  var errorMessage = GetErrorMessage(e.GPResult);
                  tcs.SetException(new Exception(errorMessage));
               }
            }
            catch (Exception ex)
            {
               tcs.SetException(ex);
            }
         };

         packageExtractor.ExtractPackageExecuted += extractPackageExecutedDelegate;
         publishJob.StatusId = PublishJob.JobStatusId.Extracting;
         dataDir = tempDir + @"\" + publishJob.PolDatabaseName;

         string package = tempDir + @"\" + publishJob.PolDatabaseName + ".lpk";
         try
         {
            Task.Factory.StartNew(() => { packageExtractor.ExtractPackageAsync(package, dataDir); }, tokenSource.Token, TaskCreationOptions.None, uiSyncContext);
         }
         catch (Exception ex)
         {
            tcs.SetException(ex);
         }

         return tcs.Task;
      }

      /// <summary>
      /// Opens the .lpk with LayerFileClass only to inspect its data source. Unless the layer is a
      /// feature layer whose data source type contains "Geodatabase", it completes at once with a
      /// null result and starts no geoprocess.
      /// </summary>
      private Task<string> CreateShapefileTask(Task previousTask)
      {
         var shapefileCreator = new ShapefileCreator();
         TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
         bool isFileGeodatabaseLayer = false;

         ILayerFile layerFile = new LayerFileClass();
         string package = tempDir + @"\" + publishJob.PolDatabaseName + ".lpk";
         layerFile.Open(package);
         ILayer layer = layerFile.Layer;
         if (layer is IFeatureLayer && layer is IGeoFeatureLayer && ((IGeoFeatureLayer)layer).DataSourceType.Contains("Geodatabase"))
            isFileGeodatabaseLayer = true;
         // Closed before a geoprocess starts on the same package.
         layerFile.Close();
         if (!isFileGeodatabaseLayer)
         {
            tcs.SetResult(null);
            return tcs.Task;
         }

         EventHandler<GeoprocessExecutedEventArgs> createShapefileExecutedDelegate = null;
         createShapefileExecutedDelegate = (object sender, GeoprocessExecutedEventArgs e) =>
         {
            shapefileCreator.CreateShapefileExecuted -= createShapefileExecutedDelegate;
            try
            {
               if (e.GPResult.Status == esriJobStatus.esriJobSucceeded)
               {
                  publishJob.StatusId = PublishJob.JobStatusId.ShapefileCreated;
                  logger.Trace("Shapefile created");
                  tcs.SetResult(e.GPResult.GetOutput(0).GetAsText());
               }
               else
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Error;
                  var errorMessage = GetErrorMessage(e.GPResult);
                  tcs.SetException(new Exception(errorMessage));
               }
            }
            catch (Exception ex)
            {
               tcs.SetException(ex);
            }
         };

         shapefileCreator.CreateShapefileExecuted += createShapefileExecutedDelegate;
         publishJob.StatusId = PublishJob.JobStatusId.CreatingShapefile;
         // Every dot in the whole path becomes an underscore, including dots in tempDir:
         // C:\my.tmp\roads.v2 becomes C:\my_tmp\roads_v2. dataDir must already be set, as
         // ExtractPackageTask does, or Replace is called on null.
         dataDir = dataDir.Replace(".", "_");
         var shapeDir = dataDir + @"\" + "shapeData";
         Directory.CreateDirectory(shapeDir);

         try
         {
            Task.Factory.StartNew(() => { shapefileCreator.CreateShapefileAsync(package, shapeDir); }, tokenSource.Token, TaskCreationOptions.None, uiSyncContext);
         }
         catch (Exception ex)
         {
            tcs.SetException(ex);
         }

         return tcs.Task;
      }

      /// <summary>
      /// Moves tempDir\Name.lyr and tempDir\Name.lpk into the folder tempDir\Name, replacing older
      /// copies: C:\T\roads.lpk goes to C:\T\roads\roads.lpk. That folder must exist, which
      /// ProjectTask ensures. A missing source is only logged, so the step still reports Bundled.
      /// </summary>
      private void BundleFiles(CancellationToken token)
      {
         // Bound to the same token as its continuation, so a cancel ends the step as Canceled
         // before any file moves.
         token.ThrowIfCancellationRequested();

         string folderName;
         string polDatabaseName;

         publishJob.StatusId = PublishJob.JobStatusId.Bundling;
         // Move files to file folder
         polDatabaseName = this.publishJob.PolDatabaseName;
         folderName = this.GetFolderName();
         string layerFile = tempDir + @"\" + polDatabaseName + ".lyr";
         string dataFile = tempDir + @"\" + polDatabaseName + ".lpk";
         string movedLayerFile = folderName + @"\" + polDatabaseName + ".lyr";
         string movedDataFile = folderName + @"\" + polDatabaseName + ".lpk";
         MoveFile(layerFile, movedLayerFile);
         MoveFile(dataFile, movedDataFile);

         publishJob.StatusId = PublishJob.JobStatusId.Bundled;
         logger.Trace("Files bundled: " + this.publishJob.ClientDisplayName);
      }

      /// <summary>
      /// Runs AnalyzeLayer synchronously on the single-thread StaTaskScheduler that ProcessLayer
      /// gives it, then returns an already completed task. A result of 0 from Analyze counts as
      /// success; any other value fails the step.
      /// </summary>
      private Task AnalyzeLayerTask(Task previousTask)
      {
         CancellationToken token = tokenSource.Token;
         token.ThrowIfCancellationRequested();
         publishJob.StatusId = PublishJob.JobStatusId.Analyzing;
         TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
         
         logger.Trace("Analyzing layer: " + this.publishJob.ClientDisplayName);
         if ((new AnalyzeLayer.AnalyzeLayer(logger, tempDir)).Analyze(this.publishJob.PolDatabaseName) == 0)
         {
            logger.Trace("Layer analyzed: " + this.publishJob.ClientDisplayName);
            publishJob.StatusId = PublishJob.JobStatusId.Analyzed;
            tcs.SetResult(String.Empty);
         }
         else
         {
            publishJob.StatusId = PublishJob.JobStatusId.Error;
            // The message is built after StatusId is set to Error, so its text is "Error: Error".
            tcs.SetException(new Exception(string.Format("Error: {0}", publishJob.StatusId)));
            logger.Error("Error analyzing layer: " + this.publishJob.ClientDisplayName);
         }

         return tcs.Task;
      }
      
      /// <summary>
      /// Zips the bundle folder for this job, passing dataDir as the data folder only when
      /// publishJob.Data is set. An oversized archive doesn't throw here: Cancel stops the upload
      /// steps through the token, while this task itself completes normally.
      /// </summary>
      private void Zip(CancellationToken token)
      {
         string dataFolder = string.Empty;

         token.ThrowIfCancellationRequested();
         publishJob.StatusId = PublishJob.JobStatusId.Zipping;
         var zipper = new Zipper(tempDir);
         if (publishJob.Data) dataFolder = dataDir;
         // Only a size strictly below the limit passes: 2097151999 continues, 2097152000 cancels
         // the job.
         if (zipper.Zip(publishJob.PolDatabaseName, GetFolderName(), publishJob.Data, publishJob.Symbology, dataFolder) < MaxZipFileSize)
         {
            publishJob.StatusId = PublishJob.JobStatusId.Zipped;
            logger.Trace("File zipped: " + this.publishJob.ClientDisplayName);
         }
         else
         {
            publishJob.Comments = "File exceeds upload size limit";
            // Cancel ends with StatusId set to Error, and Comments keeps this text unless a failed
            // server cancel replaces it.
            this.Cancel(PublishJob.JobStatusId.Error);
         }
      }

      /// <summary>
      /// Calls PrepareForUploadAsync with the job's key, customer, database name, display name and
      /// "shp". The result only gates the next step, which doesn't read it.
      /// </summary>
      private Task PrepareForUploadTask(Task previousTask)
      {
         tokenSource.Token.ThrowIfCancellationRequested();
         HostedDataWebService service = new HostedDataWebService();
         TaskCompletionSource<PrepareForUploadResult> tcs = new TaskCompletionSource<PrepareForUploadResult>();

         service.PrepareForUploadCompleted += (object sender, PrepareForUploadCompletedEventArgs e) =>
         {
            if (e.success)
            {
               logger.Trace("Preparing for upload finished successfully: " + publishJob.ClientDisplayName);
               publishJob.StatusId = PublishJob.JobStatusId.ReadyToUpload;
               tcs.SetResult(e.result);
            }
            else
            {
               publishJob.StatusId = PublishJob.JobStatusId.Error;
               tcs.SetException(new Exception(e.user_message));
               logger.Error("Prepare for upload: " + publishJob.ClientDisplayName + " " + e.error);
               if (e.error_code == "FWK-1012")
               {
                  LogoutData messengerData = new LogoutData(){ Message = e.user_message };
                  Messenger.Default.Send(messengerData);
               }
            }
         };
         logger.Trace("Preparing for upload: " + publishJob.ClientDisplayName);
         publishJob.StatusId = PublishJob.JobStatusId.PreparingToUpload;
         service.PrepareForUploadAsync(publishJob.Key, publishJob.CustomerId, publishJob.PolDatabaseName, publishJob.ClientDisplayName, "shp");
         return tcs.Task;
      }

      /// <summary>
      /// Uploads the archive at GetFolderName() + ".Zip", that is tempDir\Name.Zip, so the zip
      /// step's output must sit at that path. On success the server's job_id is stored in
      /// publishJob.JobId for NotifyFinishedTask, SubmitJobTask, MonitorProgress and Cancel.
      /// </summary>
      private Task UploadDataTask(Task previousTask)
      {
         var token = tokenSource.Token;
         token.ThrowIfCancellationRequested();

         HostedDataWebService service = new HostedDataWebService();
         TaskCompletionSource<UploadResult> tcs = new TaskCompletionSource<UploadResult>();

         service.UploadDataCompleted += (object sender, UploadDataCompletedEventArgs e) =>
         {
            // The try turns a throw while reading the reply, such as from e.Result, into a failed
            // task.
            try
            {
               if (e.success)
               {
                  logger.Trace("Upload succeeded: " + this.publishJob.ClientDisplayName);
                  // JobId is stored before SetResult, so the continuations released by SetResult
                  // already see it.
                  publishJob.JobId = e.Result.job_id;
                  publishJob.StatusId = PublishJob.JobStatusId.Uploaded;
                  tcs.SetResult(e.Result);
               }
               else
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Error;
                  logger.Error("Upload failed with error '" + e.error + "': " + this.publishJob.ClientDisplayName);
                  tcs.SetException(new Exception(e.user_message));
                  if (e.error_code == "FWK-1012")
                  {
                     LogoutData messengerData = new LogoutData(){ Message = e.user_message };
                     Messenger.Default.Send(messengerData);
                  }
               }
            }
            catch (Exception ex)
            {
               publishJob.StatusId = PublishJob.JobStatusId.Error;
               logger.Error(string.Format("Upload to {0} failed", this.publishJob.ClientDisplayName), ex);
               tcs.SetException(ex);
            }
         };

         publishJob.StatusId = PublishJob.JobStatusId.Uploading;
         try
         {
            logger.Trace("Starting file upload: " + this.publishJob.ClientDisplayName);
            service.UploadDataAsync(publishJob.Key, publishJob.CustomerId, publishJob.PolDatabaseName, publishJob.ClientDisplayName, "shp", GetFolderName() + ".Zip");
            logger.Trace("File upload started: " + this.publishJob.ClientDisplayName);
         }
         catch (Exception ex)
         {
            // Only a synchronous throw from starting the upload lands here; a failed upload
            // reports through the handler.
            tcs.SetException(ex);
         }

         return tcs.Task;
      }

      /// <summary>
      /// Asks the server to check the uploaded job. A non-null result counts as success even when
      /// it reports a schema mismatch; that case is left to the user.
      /// </summary>
      private Task NotifyFinishedTask(Task previousTask)
      {
         tokenSource.Token.ThrowIfCancellationRequested();

         HostedDataWebService service = new HostedDataWebService();
         TaskCompletionSource<NotifyFinishedResult> tcs = new TaskCompletionSource<NotifyFinishedResult>();

         service.NotifyFinishedCompleted += (object sender, NotifyFinishedCompletedEventArgs e) =>
         {
            // Logged on every reply, failed ones included.
            logger.Trace("Upload file validated: " + this.publishJob.ClientDisplayName);
            if (e.result != null)
            {
               if (e.result.schema_mismatch)
               {
                  // The dialog is shown from the completion handler, on whatever thread raises the
                  // event, and blocks that thread until the user answers.
                  if (MessageBox.Show("Schema mismatch. Do you wish to continue?", this.publishJob.ClientDisplayName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                  {
                     this.publishJob.StatusId = PublishJob.JobStatusId.Verified;
                     tcs.SetResult(e.result);
                  }
                  else
                  {
                     this.publishJob.Comments = "Schema mismatch";
                     // On No, the token cancel keeps SubmitJobTask and monitoring from running.
                     // The job ends Canceled, with Comments as set here unless a failed server
                     // cancel replaces it.
                     this.Cancel(PublishJob.JobStatusId.Canceled);
                  }
               }
               else
               {
                  publishJob.StatusId = PublishJob.JobStatusId.Verified;
                  tcs.SetResult(e.result);
               }
            }
            else
            {
               publishJob.StatusId = PublishJob.JobStatusId.Error;
               this.publishJob.Comments = e.error;
               tcs.SetException(new Exception(e.user_message));
               if (e.error_code == "FWK-1012")
               {
                  LogoutData messengerData = new LogoutData() { Message = e.user_message };
                  Messenger.Default.Send(messengerData);
               }
            }
         };

         publishJob.StatusId = PublishJob.JobStatusId.Verifying;
         service.NotifyFinishedAsync(publishJob.Key, publishJob.JobId);
         return tcs.Task;
      }

      /// <summary>
      /// Submits the uploaded job by key and JobId. On success StatusId becomes Submitted, and
      /// MonitorProgress follows the job's state from there.
      /// </summary>
      private Task SubmitJobTask(Task previousTask)
      {
         tokenSource.Token.ThrowIfCancellationRequested();

         HostedDataWebService service = new HostedDataWebService();
         TaskCompletionSource<SubmitJobResult> tcs = new TaskCompletionSource<SubmitJobResult>();

         service.SubmitJobCompleted += (object sender, SubmitJobCompletedEventArgs e) =>
         {
            logger.Trace("Job created: " + this.publishJob.ClientDisplayName);
            if (e.result != null)
            {
               publishJob.StatusId = PublishJob.JobStatusId.Submitted;
               tcs.SetResult(e.result);
            }
            else
            {
               publishJob.StatusId = PublishJob.JobStatusId.Error;
               this.publishJob.Comments = e.error;
               tcs.SetException(new Exception(e.user_message));
               if (e.error_code == "FWK-1012")
               {
                  LogoutData messengerData = new LogoutData() { Message = e.user_message };
                  Messenger.Default.Send(messengerData);
               }
            }  
         };

         publishJob.StatusId = PublishJob.JobStatusId.Submitting;
         service.SubmitJobAsync(publishJob.Key, publishJob.JobId);
         return tcs.Task;
      }

      /// <summary>
      /// Called only by Cancel, which blocks on it. StatusId shows Canceling until the reply, and
      /// whatever the handler sets is then replaced by Cancel's own status. It doesn't check the
      /// token, which Cancel has already cancelled.
      /// </summary>
      private Task CancelJobTask(string jobId)
      {
         HostedDataWebService service = new HostedDataWebService();
         TaskCompletionSource<CancelJobResult> tcs = new TaskCompletionSource<CancelJobResult>();

         service.CancelJobCompleted += (object sender, CancelJobCompletedEventArgs e) =>
         {
            logger.Trace("Job canceled");
            if (e.result != null)
            {
               publishJob.StatusId = PublishJob.JobStatusId.Canceled;
               tcs.SetResult(e.result);
            }
            else
            {
               publishJob.StatusId = PublishJob.JobStatusId.Error;
               this.publishJob.Comments = e.error;
               tcs.SetException(new Exception(e.user_message));
               if (e.error_code == "FWK-1012")
               {
                  LogoutData messengerData = new LogoutData(){ Message = e.user_message };
                  Messenger.Default.Send(messengerData);
               }
            }
         };

         publishJob.StatusId = PublishJob.JobStatusId.Canceling;
         service.CancelJobAsync(publishJob.Key, jobId);
         return tcs.Task;
      }

      /// <summary>
      /// Returns tempDir\PolDatabaseName, used as the layer file folder, the bundle folder and,
      /// with ".Zip" appended, the upload path: C:\T and roads give C:\T\roads.
      /// </summary>
      private string GetFolderName()
      {
         return tempDir + @"\" + this.publishJob.PolDatabaseName;
      }

      /// <summary>
      /// File.Move throws when the destination exists, so an older copy is deleted first. When the
      /// source is missing, nothing is moved or deleted and only an Info line is logged.
      /// </summary>
      private void MoveFile(string sourceFile, string destinationFile)
      {
         if (System.IO.File.Exists(sourceFile))
         {
            // Delete the destination if it exists.
            if (System.IO.File.Exists(destinationFile))
               System.IO.File.Delete(destinationFile);

            //Move the file.
            System.IO.File.Move(sourceFile, destinationFile);
         }
         else 
         {
            logger.Info(string.Format("MoveFile: {0} does not exist.", sourceFile));
         }
      }
  }
}

/*
 * Holds the settings and live status of one layer upload as a bindable object, raising a change
 * notice when a property changes. A static table, shared by all jobs, maps status values to a
 * display name, a percentage, a remote flag and an end flag. Progress, Status, IsActive and
 * IsRemote all read that table for the current StatusId. The StatusId setter is the only place the
 * status field is written: it refuses to leave an end state and hides the progress bar on reaching
 * one. Publish hands the job itself to a new Publisher, and Cancel either marks the job canceled
 * directly or asks that publisher to cancel.
 */
using GalaSoft.MvvmLight;
using GalriTia.Publish;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

namespace GalriTia.Model
{
    /// <summary>
    /// One upload job: the layer settings to publish plus its status, progress and cancellation.
    /// </summary>
    public class PublishJob : ObservableObject
    {
        #region private statics

        // This dictionary is a collection of all possible job status values
        private static Dictionary<JobStatusId, JobStatus> statusDictionary = new Dictionary<JobStatusId, JobStatus>()
        {
            { JobStatusId.Starting, new JobStatus{ Name = "Starting", ProgressPct = 0, RemoteState = false, EndState = false } },
            { JobStatusId.CreatingLayerFile, new JobStatus{ Name = "Creating Layer File", ProgressPct = 2, RemoteState = false, EndState = false } },
            { JobStatusId.CreatedLayerFile, new JobStatus{ Name = "Created Layer File", ProgressPct = 5, RemoteState = false, EndState = false } },

            { JobStatusId.Waiting, new JobStatus{ Name = "Waiting", ProgressPct = 5, RemoteState = false, EndState = false } },

            { JobStatusId.Packaging, new JobStatus{ Name = "Packaging", ProgressPct = 5, RemoteState = false, EndState = false } },
            { JobStatusId.Packaged, new JobStatus{ Name = "Packaged", ProgressPct = 10, RemoteState = false, EndState = false } },

            { JobStatusId.Projecting, new JobStatus{ Name = "Projecting", ProgressPct = 10, RemoteState = false, EndState = false } },
            { JobStatusId.Projected, new JobStatus{ Name = "Projected", ProgressPct = 20, RemoteState = false, EndState = false } },

            { JobStatusId.RepairingLayer, new JobStatus{ Name = "Repairing Layer", ProgressPct = 20, RemoteState = false, EndState = false } },
            { JobStatusId.LayerRepaired, new JobStatus{ Name = "Layer Repaired", ProgressPct = 20, RemoteState = false, EndState = false } },

            { JobStatusId.Analyzing, new JobStatus{ Name = "Analyzing", ProgressPct = 20, RemoteState = false, EndState = false } },
            { JobStatusId.Analyzed, new JobStatus{ Name = "Analyzed", ProgressPct = 30, RemoteState = false, EndState = false } },

            { JobStatusId.WritingSldFile, new JobStatus{ Name = "Writing Sld File", ProgressPct = 30, RemoteState = false, EndState = false } },
            { JobStatusId.SldFileWritten, new JobStatus{ Name = "Sld File Written", ProgressPct = 40, RemoteState = false, EndState = false } },

            { JobStatusId.Bundling, new JobStatus{ Name = "Bundling", ProgressPct = 40, RemoteState = false, EndState = false } },
            { JobStatusId.Bundled, new JobStatus{ Name = "Bundled", ProgressPct = 40, RemoteState = false, EndState = false } },

            { JobStatusId.Zipping, new JobStatus{ Name = "Zipping", ProgressPct = 40, RemoteState = false, EndState = false } },
            { JobStatusId.Zipped, new JobStatus{ Name = "Zipped", ProgressPct = 45, RemoteState = false, EndState = false } },

            { JobStatusId.PreparingToUpload, new JobStatus{ Name = "Preparing To Upload", ProgressPct = 45, RemoteState = false, EndState = false } },
            { JobStatusId.ReadyToUpload, new JobStatus{ Name = "Ready To Upload", ProgressPct = 45, RemoteState = false, EndState = false } },

            { JobStatusId.Uploading, new JobStatus{ Name = "Uploading", ProgressPct = 45, RemoteState = false, EndState = false } },
            { JobStatusId.Uploaded, new JobStatus{ Name = "Uploaded", ProgressPct = 60, RemoteState = false, EndState = false } },

            { JobStatusId.Verifying, new JobStatus{ Name = "Verifying", ProgressPct = 60, RemoteState = false, EndState = false } },
            { JobStatusId.Verified, new JobStatus{ Name = "Verified", ProgressPct = 60, RemoteState = false, EndState = false } },

            { JobStatusId.Submitting, new JobStatus{ Name = "Submitting", ProgressPct = 60, RemoteState = false, EndState = false } },
            { JobStatusId.Submitted, new JobStatus{ Name = "Submitted", ProgressPct = 60, RemoteState = true, EndState = false } },

            { JobStatusId.Ingesting, new JobStatus{ Name = "Ingesting", ProgressPct = 70, RemoteState = true, EndState = false } },

            { JobStatusId.Processing, new JobStatus{ Name = "Processing", ProgressPct = 80, RemoteState = true, EndState = false } },

            { JobStatusId.Producing, new JobStatus{ Name = "Producing", ProgressPct = 90, RemoteState = true, EndState = false } },

            { JobStatusId.Activating, new JobStatus{ Name = "Activating", ProgressPct = 95, RemoteState = true, EndState = false } },
            { JobStatusId.Published, new JobStatus{ Name = "Published", ProgressPct = 100, RemoteState = false, EndState = true } },

            { JobStatusId.Canceling, new JobStatus{ Name = "Canceling", ProgressPct = 10, RemoteState = false, EndState = false } },
            { JobStatusId.Canceled, new JobStatus{ Name = "Canceled", ProgressPct = 0, RemoteState = false, EndState = true } },

            { JobStatusId.Error, new JobStatus{ Name = "Error", ProgressPct = 0, RemoteState = false, EndState = true } }
        };

        #endregion

        #region private variables

        /// <summary>
        /// Backing fields for the bindable properties. Most setters below return early on an equal
        /// value, so PropertyChanged fires only on a real change; PolDatabaseName is the exception.
        /// </summary>
        private string key;
        private string customerId;
        private string polDisplayName;
        private string clientDisplayName;
        private string polDatabaseName;
        private bool newLayer;
        private bool data;
        private bool symbology;
        private string jobId;
        /// <summary>
        /// Starts at the enum's first value, Waiting, which the table lists at 5 percent with no
        /// end state, so a new job counts as active before any work has begun.
        /// </summary>
        private JobStatusId statusId;
        /// <summary>
        /// Defaults to Visibility.Visible, the zero value of that enum, so the progress bar shows
        /// from the start until an end state hides it.
        /// </summary>
        private Visibility progressVisibility;
        private string comments;
        /// <summary>
        /// Null until Publish runs; Cancel relies on that to recognise a job that never started.
        /// </summary>
        private Publisher publisher;
        private string geoTransformation;

        #endregion

        #region publish properties

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                // String equality here is ordinal, so a change only in letter case still counts as
                // a change and is announced.
                if (key == value)
                {
                    return;
                }

                key = value;

                RaisePropertyChanged(KeyPropertyName);
            }
        }

        public string CustomerId
        {
            get
            {
                return customerId;
            }
            set
            {
                if (customerId == value)
                {
                    return;
                }

                customerId = value;

                RaisePropertyChanged(CustomerIdPropertyName);
            }
        }

        public string PolDisplayName
        {
            get
            {
                return polDisplayName;
            }
            set
            {
                if (polDisplayName == value)
                {
                    return;
                }

                polDisplayName = value;

                RaisePropertyChanged(PolDisplayNamePropertyName);
            }
        }

        public string ClientDisplayName
        {
            get
            {
                return clientDisplayName;
            }
            set
            {
                if (clientDisplayName == value)
                {
                    return;
                }

                clientDisplayName = value;

                RaisePropertyChanged(ClientDisplayNamePropertyName);
            }
        }

        /// <summary>
        /// The stored name is always the cleaned form, so reading the property back can differ from
        /// what was assigned.
        /// </summary>
        public string PolDatabaseName
        {
            get
            {
                return polDatabaseName;
            }
            set
            {
                // Each run of characters outside A-Z, a-z and 0-9 becomes one underscore; for
                // example, "My Roads-2" becomes "My_Roads_2".
                Regex reg = new Regex(@"[^A-Za-z0-9]+");
                // A null value throws ArgumentNullException here.
                string newValue = reg.Replace(value, "_");
                // A name ending in "_clipped" in any case gets an "x" appended, so "Roads_Clipped"
                // becomes "Roads_Clippedx".
                if (newValue.ToUpper().EndsWith("_CLIPPED"))
                {
                    // The added x means the name no longer ends in _clipped, so assigning a stored
                    // name again leaves it unchanged; for example, "Roads_Clippedx" cleans to
                    // itself.
                    newValue += "x";
                }

                // The comparison uses the fully cleaned name. Assigning "Roads Clipped" twice
                // stores "Roads_Clippedx" only once, though both assignments raise the notice.
                if (polDatabaseName != newValue)
                {
                    polDatabaseName = newValue;
                }

                // This notice is raised even when the cleaned name has not changed.
                RaisePropertyChanged(PolDatabaseNamePropertyName);
            }
        }

        public bool NewLayer
        {
            get
            {
                return newLayer;
            }
            set
            {
                if (newLayer == value)
                {
                    return;
                }

                newLayer = value;

                RaisePropertyChanged(NewLayerPropertyName);
            }
        }

        public bool Data
        {
            get
            {
                return data;
            }
            set
            {
                if (data == value)
                {
                    return;
                }

                data = value;

                RaisePropertyChanged(DataPropertyName);
            }
        }

        public bool Symbology
        {
            get
            {
                return symbology;
            }
            set
            {
                if (symbology == value)
                {
                    return;
                }

                symbology = value;

                RaisePropertyChanged(SymbologyPropertyName);
            }
        }
        #endregion

        #region job properties

        public string JobId
        {
            get
            {
                return jobId;
            }
            set
            {
                if (jobId == value)
                {
                    return;
                }

                jobId = value;

                RaisePropertyChanged(JobIdPropertyName);
            }
        }

        /// <summary>
        /// Drives Progress, Status and ProgressVisibility from statusDictionary.
        /// </summary>
        public JobStatusId StatusId
        {
            get
            {
                return statusId;
            }
            set
            {
                // An equal value returns before the end-state check, so setting the current status
                // again raises nothing.
                if (statusId == value)
                {
                    return;
                }

                /*
                 * Once in an end state, the status cannot switch to a non end state.
                 */
                if (true == statusDictionary[this.StatusId].EndState && false == statusDictionary[value].EndState)
                {
                    // For example, once the job is Canceled, a later Uploading is dropped. Error
                    // after Canceled, or Canceled after Published, is still accepted, because both
                    // values are end states.
                    return;
                }

                // The field is written before ProgressVisibility changes, so handlers of that
                // notice already see the new status.
                statusId = value;

                // Reaching an end state hides the progress bar; nothing here shows it again.
                if (true == statusDictionary[value].EndState)
                {
                    // Assigning through the property raises ProgressVisibility's own notice, but
                    // only when the bar was not already hidden.
                    ProgressVisibility = Visibility.Hidden;
                }

                // Progress and Status are derived from StatusId, so they are announced here rather
                // than by setters of their own.
                RaisePropertyChanged(ProgressPropertyName);
                RaisePropertyChanged(StatusPropertyName);
            }
        }
        /// <summary>
        /// The order of these values is not used by statusDictionary; progress comes from the
        /// table, not from the position.
        /// </summary>
        public enum JobStatusId
        {
            Waiting, Starting,
            RepairingLayer, LayerRepaired,
            CreatingLayerFile, CreatedLayerFile,
            Packaging, Packaged,
            Projecting, Projected,
            Extracting, Extracted,
            Bundling, Bundled,
            CreatingShapefile, ShapefileCreated,
            Analyzing, Analyzed,
            WritingSldFile, SldFileWritten,
            Zipping, Zipped,
            PreparingToUpload, ReadyToUpload,
            Uploading, Uploaded,
            Verifying, Verified,
            Submitting, Submitted,
            /// <summary>
            /// These three remote steps have no paired finished value; the table gives them 70, 80
            /// and 90 percent.
            /// </summary>
            Ingesting,
            Processing,
            Producing,
            /// <summary>
            /// Published is the only end state at 100 percent, and it is not remote, so IsRemote
            /// turns false once the job is published.
            /// </summary>
            Activating, Published,
            /// <summary>
            /// Canceling is not an end state and sits at 10 percent, so a job canceled late visibly
            /// drops back before Canceled sets it to 0.
            /// </summary>
            Canceling, Canceled,
            Error
        }

        /// <summary>
        /// Reads the percentage for the current state from the table; for example, Uploaded gives
        /// 60.
        /// </summary>
        public int Progress
        {
            get
            {
                return statusDictionary[this.StatusId].ProgressPct;
            }
        }

        /// <summary>
        /// The StatusId setter only ever sets this to Hidden; showing the bar again has to come
        /// from an outside assignment.
        /// </summary>
        public Visibility ProgressVisibility
        {
            get
            {
                return progressVisibility;
            }
            set
            {
                if (progressVisibility == value)
                {
                    return;
                }

                progressVisibility = value;
                RaisePropertyChanged(ProgressVisibilityPropertyName);
            }
        }

        public string Status
        {
            get
            {
                // Gives the table's display text rather than the enum name; for example,
                // SldFileWritten reads as "Sld File Written".
                return statusDictionary[this.StatusId].Name;
            }
        }

        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                if (comments == value)
                {
                    return;
                }

                comments = value;

                RaisePropertyChanged(CommentsPropertyName);
            }
        }

        public string GeoTransformation
        {
            get
            {
                return geoTransformation;
            }
            set
            {
                if (geoTransformation == value)
                {
                    return;
                }

                geoTransformation = value;

                RaisePropertyChanged(GeoTransformationPropertyName);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Start upload of layer
        /// </summary>
        public void Publish()
        {
            // A new Publisher is created on every call, and Cancel reaches only the latest one.
            publisher = new Publisher();
            // Publish does not check IsActive, so calling it on a finished or canceled job still
            // creates and starts a new Publisher.
            publisher.Publish(this);
        }

        /// <summary>
        /// Cancel upload of layer
        /// </summary>
        public void Cancel()
        {
            // Cancel does nothing once the job is in an end state.
            if (true == IsActive())
            {
                // Before Publish has been called there is no publisher, and the job is only
                // marked canceled.
                if (publisher == null)
                {
                    // Going through the StatusId setter, this hides the progress bar and raises
                    // the Progress and Status notices like any other end state.
                    StatusId = JobStatusId.Canceled;
                }
                else
                {
                    // On this path the method does not set StatusId itself. Canceled is passed to
                    // the publisher, so the job's status changes only if the publisher sets it.
                    publisher.Cancel(JobStatusId.Canceled);
                }
            }
        }

        /// <summary>
        /// Does the job have active processing going on
        /// </summary>
        /// <returns>true for active. false if inactive</returns>
        public bool IsActive()
        {
            // Active means not in an end state, so a job that has never started is also counted as
            // active.
            return
                (
                    false == statusDictionary[this.StatusId].EndState  // not in an end state
                );
        }

        /// <summary>
        /// Is the job in a state where the server is in control.
        /// </summary>
        /// <returns>true for active. false if inactive</returns>
        public bool IsRemote()
        {
            // The table marks Submitted, Ingesting, Processing, Producing and Activating as
            // remote. Every other listed status, including Published, Canceled and Error, gives
            // false.
            return
                (
                    statusDictionary[this.StatusId].RemoteState
                );
        }

        #endregion

        /// <summary>
        /// These names are passed to RaisePropertyChanged and must match the property names
        /// exactly, or bound views miss the update.
        /// </summary>
        private const string KeyPropertyName = "Key";
        private const string CustomerIdPropertyName = "CustomerId";
        private const string PolDisplayNamePropertyName = "PolDisplayName";
        private const string LayerNamePropertyName = "LayerName";
        private const string ClientDisplayNamePropertyName = "ClientDisplayName";
        private const string PolDatabaseNamePropertyName = "PolDatabaseName";
        private const string NewLayerPropertyName = "NewLayer";
        private const string DataPropertyName = "Data";
        private const string SymbologyPropertyName = "Symbology";

        /// <summary>
        /// Progress and Status have no backing field or setter; the StatusId setter raises their
        /// names whenever the status changes.
        /// </summary>
        private const string JobIdPropertyName = "JobId";
        private const string ProgressPropertyName = "Progress";
        private const string ProgressVisibilityPropertyName = "ProgressVisibility";
        private const string StatusPropertyName = "Status";
        private const string CommentsPropertyName = "Comments";
        private const string GeoTransformationPropertyName = "GeoTransformation";
    }
}

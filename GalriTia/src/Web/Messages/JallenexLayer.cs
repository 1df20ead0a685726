// ReSharper disable CheckNamespace

using System;

namespace GalriTia.Web.Messages
{
    /// <summary>
    /// A hosted layer as the server reports it. The status field holds one of the Status constants
    /// below. The constants are listed in lifecycle order, then the inactive and error states.
    /// </summary>
    public class JallenexLayer
    {
        /// <summary>
        /// Prepared in HD, but no data published
        /// </summary>
        public const string StatusPrepared = "prepared";

        /// <summary>
        /// Uploaded to HD, but not processed
        /// </summary>
        public const string StatusUploaded = "uploaded";

        /// <summary>
        /// Uploaded to HD, and processed, but not submitted
        /// </summary>
        public const string StatusVerified = "verified";

        /// <summary>
        /// Submitted for publishing but nothing yet has been picked up by HD
        /// </summary>
        public const string StatusSubmitted = "submitted";

        /// <summary>
        /// Submitted for publishing, ingesting has started
        /// </summary>
        public const string StatusIngesting = "ingesting";

        /// <summary>
        /// Ingestion complete, but layer is still being processed while it is made available to the viewer
        /// </summary>
        public const string StatusProcessing = "processing";

        /// <summary>
        /// HD is done, but the viewer is not done processing the layer
        /// </summary>
        public const string StatusProducing = "producing";

        /// <summary>
        /// HD and the viewer are done, and data has been loaded into the viewer
        /// </summary>
        public const string StatusPublished = "published";

        /// <summary>
        /// The viewer is in the process of marking the layer an error, and will be inactive within X minutes
        /// </summary>
        public const string StatusInactive = "inactive";

        /// <summary>
        /// No layer exists on the server
        /// </summary>
        public const string StatusError = "error";

        /// <summary>
        /// Comparing against the constants is case-sensitive, so status strings must match them
        /// exactly.
        /// </summary>
        public string layer_name { get; set; }

        public bool configured { get; set; }

        public string display_name { get; set; }

        public string client_display_name { get; set; }

        public string published_id { get; set; }

        public string staging_id { get; set; }

        public string shape_type { get; set; }

        public DateTime last_published { get; set; }

        /// <summary>
        /// An integer percentage of the import, presumably from 0 to 100.
        /// </summary>
        public int percentage_imported { get; set; }

        public string status { get; set; }
    }
}

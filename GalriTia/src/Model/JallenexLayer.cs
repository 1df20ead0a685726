using GalaSoft.MvvmLight;

namespace GalriTia.Model
{
    /// <summary>
    /// A layer as held on the server, with its status given as one of the string constants below.
    /// </summary>
    public class JallenexLayer : ObservableObject
    {
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the layer is new and no data
        //     has been uploaded for the layer yet.
        public const string StatusPrepared = "prepared";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the layer has at least part
        //     of its data uploaded. More data can still be uploaded to the layer and the layer
        //     definition can be edited.
        public const string StatusUploaded = "uploaded";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that data has been uploaded for
        //     the layer, however the data on the server may not exactly match the data that
        //     was uploaded since additional processing of the data may have been requested
        //     (for example a clip). More data can still be uploaded (matching the same schema
        //     for an update/append) and the layer definition can be edited.
        public const string StatusVerified = "verified";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that a clip has been submitted
        //     for this layer. This layer has been produced from another layer. It's status/ID
        //     indicate the request made and the request to be produced by system admins.
        public const string StatusSubmitted = "submitted";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the layer is being ingested
        //     by the map host.
        public const string StatusIngesting = "ingesting";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the layer has the given ID
        //     for ProcessingId and is in the given processing status at the modeling machines.
        public const string StatusProcessing = "processing";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the layer has the given ID
        //     for ProductionId and is in the given production status at the production machines.
        public const string StatusProducing = "producing";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the uploaded layer has been
        //     published.
        public const string StatusPublished = "published";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the layer is not ready to
        //     be published.
        public const string StatusInactive = "inactive";
        //
        // Summary:
        //     This is a common status for a layer. Indicates that the layer is in an error
        //     state. Please contact technical support for details.
        public const string StatusError = "error";

        /// <summary>
        /// Only LastPublished and ClientDisplayName raise change notices; the other properties
        /// change silently.
        /// </summary>
        public bool Configured { get; set; }
        public System.DateTime LastPublished
        {
            get
            {
                return _LastPublished;
            }
            set
            {
                // Setting the same value raises no notice.
                if (_LastPublished == value)
                {
                    return;
                }

                _LastPublished = value;

                RaisePropertyChanged(LastPublishedPropertyName);
            }
        }
        //
        // Summary:
        //     (required) A user facing name for the layer.
        public string DisplayName { get; set; }
        //
        // Summary:
        //     0(disabled) or 1(enabled). 1 if the layer has not been filtered by view (via
        //     getLayerList2) and is available to access otherwise. Typically set by the administrator
        //     or by flying the geoserver horizon.
        public int Enabled { get; set; }
        //
        // Summary:
        //     A user defined display name.  It is prepended to the layer DisplayName.  This
        //     field is used by Uploaders as a way to distinguish between different Clips.
        public string ClientDisplayName
        {
            // A bound view refreshes on ClientDisplayName changes only through this setter.
            get
            {
                return _ClientDisplayName;
            }
            set
            {
                if (_ClientDisplayName == value)
                {
                    return;
                }
                _ClientDisplayName = value;
                RaisePropertyChanged(ClientDisplayNamePropertyName);
            }
        }
        //
        // Summary:
        //     (required) An ID for the layer. This ID is assigned by the system and should
        //     not equal the DisplayName, LayerName or be known to customers.
        public string Id { get; set; }
        //
        // Summary:
        //     (required) The name of the PostGIS table which stores the data.
        public string LayerName { get; set; }
        //
        // Summary:
        //     If status is processing or producing, this is a numeric percentage complete indicator
        //     of the stage.  If this value is -1, the percentage value is unknown.
        public int PercentageImported { get; set; }
        //
        // Summary:
        //     The ID of the published layer in the map host.
        public string PublishedId { get; set; }
        //
        // Summary:
        //     The shape type of the uploaded data.
        public string ShapeType { get; set; }
        //
        // Summary:
        //     A human readable display string that indicates the current status of the layer,
        //     processing, production or publishing.
        public string Status { get; set; }
        //
        // Summary:
        //     Intended for internal use only, do not expose to users or customers. This ID
        //     is the ID for the workspace (postgres database on the WFS host).
        public string StagingId { get; set; }

        System.DateTime _LastPublished;
        string _ClientDisplayName;

        /// <summary>
        /// These names must match the property names, or bound views will not refresh.
        /// </summary>
        public const string LastPublishedPropertyName = "LastPublished";
        public const string ClientDisplayNamePropertyName = "ClientDisplayName";
    }
}

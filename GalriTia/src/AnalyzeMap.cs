/*
 * Reports which label engine a map uses by comparing the class ID of its annotation engine's
 * feature layer properties with the standard and Maplex engine IDs.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;

namespace GalriTia
{
    public class AnalyzeMap
    {
        private readonly IMap _map;
        private const string StandardLabelEngineId = "{01004145-0D1C-11D2-A26F-080009B6F22B}";
        private const string MaplexLabelEngineId = "{20664808-0D1C-11D2-A26F-080009B6F22B}";

        public AnalyzeMap(IMap map)
        {
            _map = map;
        }

        public LabelEngine LabelEngine
        {
            get
            {
                var engineID = (IUID)_map.AnnotationEngine.FeatureLayerPropertiesID;
                // Case is ignored, so upper- or lower-case GUID text both match; any other engine
                // yields Unknown.
                if (string.Equals((string)engineID.Value, StandardLabelEngineId, StringComparison.OrdinalIgnoreCase)) return LabelEngine.Standard;
                if (string.Equals((string)engineID.Value, MaplexLabelEngineId, StringComparison.OrdinalIgnoreCase)) return LabelEngine.Maplex;
                return LabelEngine.Unknown;
            }
        }
    }
}

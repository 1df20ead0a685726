/*
 * Bindable layer entry whose setters for name, visibility and support raise PropertyChanged only
 * when the value actually changes, so repeated assignment causes no refresh. GeoTransformations is
 * not cached; each read asks the shared IAnalyzeLayers for the transformations of the current
 * LayerName.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace GalriTia.Model
{
    public class EsriLayer : ObservableObject
    {
        private string layerName;
        private bool isVisible;
        private bool isSupported;
        private ICollection<string> geoTransformations;
        private readonly IAnalyzeLayers _analyzeLayers;

        /// <summary>
        /// The IAnalyzeLayers is needed for GeoTransformations reads; passing null makes every read
        /// of that property throw a NullReferenceException.
        /// </summary>
        public EsriLayer(IAnalyzeLayers analyzeLayers)
        {
            _analyzeLayers = analyzeLayers;
        }

        public string LayerName
        {
            get
            {
                return layerName;
            }
            set
            {
                if (layerName == value)
                {
                    return;
                }

                layerName = value;
                RaisePropertyChanged(LayerNamePropertyName);
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value;
                RaisePropertyChanged(IsVisiblePropertyName);
            }
        }

        public bool IsSupported
        {
            get
            {
                return isSupported;
            }
            set
            {
                if (isSupported == value)
                {
                    return;
                }

                isSupported = value;
                RaisePropertyChanged(IsSupportedPropertyName);
            }
        }

        public virtual ICollection<string> GeoTransformations
        {
            get
            {
                // Each read overwrites the backing field with a fresh lookup, so a value given to
                // the setter lasts only until the next read, and the lookup depends on LayerName
                // having been set first.
                geoTransformations = _analyzeLayers.GetGeoTransformations(LayerName);
                return geoTransformations;
            }
            set
            {
                // Reference comparison: a different collection with equal contents still raises
                // PropertyChanged.
                if (geoTransformations == value)
                {
                    return;
                }

                geoTransformations = value;
                RaisePropertyChanged(GeoTransformationsPropertyName);
            }
        }

        private const string LayerNamePropertyName = "LayerName";
        private const string IsVisiblePropertyName = "IsVisible";
        private const string IsSupportedPropertyName = "IsSupported";
        private const string GeoTransformationsPropertyName = "GeoTransformations";
    }
}

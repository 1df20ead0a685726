/*
 * Wraps one JallenexLayer model for binding and pairs it with a chosen EsriLayer and a geo
 * transformation from that layer's list. The model's LastPublished and ClientDisplayName changes
 * are forwarded as this view model's own property changes. Choosing an EsriLayer enables the
 * transformation combo box and resets the selected transformation to the first entry of a freshly
 * built list. The transformation setter, whenever its value actually changes, copies the selected
 * layer's name into the model's ClientDisplayName, which then flows back out through the model
 * subscription.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalriTia.Model;

namespace GalriTia.ViewModel
{
    public class JallenexLayerViewModel : ViewModelBase
    {
        public const string ModelPropertyName = "Model";
        public const string IsSelectedPropertyName = "IsSelected";
        public const string LastPublishedStringPropertyName = "LastPublishedString";
        public const string SelectedEsriLayerPropertyName = "SelectedEsriLayer";
        public const string ClientDisplayNamePropertyName = "ClientDisplayName";
        public const string SelectedGeoTransformationPropertyName = "SelectedGeoTransformation";
        public const string GeoTransformationsPropertyName = "GeoTransformations";
        public const string GeoTransformationComboBoxEnabledPropertyName = "GeoTransformationComboBoxEnabled";

        private bool _isSelected = false;
        private JallenexLayer _model;
        private EsriLayer _selectedEsriLayer;
        private string _selectedGeoTransformation;

        /// <summary>
        /// Inserted at the head of every list GeoTransformations builds for a non-null layer, so it
        /// is what a new layer selection picks first.
        /// </summary>
        public static string DefaultGeoTransformation = "Default";

        public JallenexLayerViewModel(JallenexLayer model)
        {
            this.Model = model;
            // The model's "LastPublished" change is mapped to LastPublishedString because that
            // string is derived on each read and has nothing else to announce it.
            // ClientDisplayName is matched by name, so the model must raise it under the same
            // name.
            this.Model.PropertyChanged += (s, e) =>
            {
                if(e.PropertyName == "LastPublished")
                {
                    this.RaisePropertyChanged(LastPublishedStringPropertyName);
                }

                if (e.PropertyName == JallenexLayerViewModel.ClientDisplayNamePropertyName)
                {
                    this.RaisePropertyChanged(JallenexLayerViewModel.ClientDisplayNamePropertyName);
                }
            };
        }

        public JallenexLayer Model
        {
            get
            {
                return _model;
            }
            set
            {
                if (_model == value)
                {
                    return;
                }

                _model = value;
                RaisePropertyChanged(ModelPropertyName);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                var previousValue = _isSelected;
                _isSelected = value;
                // With broadcast set to true, this MvvmLight overload also sends a
                // PropertyChangedMessage carrying the old and new bool through the messenger, so
                // listeners outside bindings see selection changes.
                RaisePropertyChanged(IsSelectedPropertyName, previousValue, _isSelected, true);
            }
        }

        public EsriLayer SelectedEsriLayer
        {
            get
            {
                return _selectedEsriLayer;
            }
            set
            {
                if (_selectedEsriLayer == value)
                {
                    return;
                }

                _selectedEsriLayer = value;

                RaisePropertyChanged(SelectedEsriLayerPropertyName);
                // The enabled flag is derived from SelectedEsriLayer and has no setter, so it must
                // be raised here or the combo box keeps its old state.
                RaisePropertyChanged(GeoTransformationComboBoxEnabledPropertyName);

                // A non-null layer always yields at least the default entry, so the first item is
                // the default; for example, transformations "A" and "B" give a list of default, A
                // and B, and the default is selected. A null layer yields an empty list.
                if (GeoTransformations.Count > 0)
                {
                    foreach (var item in GeoTransformations)
                    {
                        SelectedGeoTransformation = item;
                        break;
                    }
                }else
                {
                    // The empty string differs from the initial null, so clearing the layer still
                    // runs the transformation setter, and that setter sets the display name to
                    // null.
                    SelectedGeoTransformation = string.Empty;
                }
                // Raised after the selection so the combo box receives the new list with its
                // selected item already chosen.
                RaisePropertyChanged(GeoTransformationsPropertyName);
            }
        }

        public bool GeoTransformationComboBoxEnabled
        {
            get
            {
                return SelectedEsriLayer != null;
            }
        }

        public string SelectedGeoTransformation
        {
            get
            {
                return _selectedGeoTransformation;
            }
            set
            {
                if (_selectedGeoTransformation == value)
                {
                    return;
                }

                _selectedGeoTransformation = value;

                RaisePropertyChanged(SelectedGeoTransformationPropertyName);

                // The display name is taken from the chosen local layer, not from the
                // transformation; with no layer selected it is cleared.
                Model.ClientDisplayName = _selectedEsriLayer?.LayerName;
            }
        }

        public string LastPublishedString
        {
            get
            {
                // Read fresh on each get and formatted with the current culture's short date
                // pattern. Bindings refresh only when the model raises "LastPublished".
                return this.Model.LastPublished.ToShortDateString();
            }
        }

        public ICollection<string> GeoTransformations
        {
            get
            {
                List<string> geoTransformations;
                if (SelectedEsriLayer != null)
                {
                    // This builds a new list on every get, so inserting the default entry never
                    // alters the layer's own collection, and changes made to the returned list are
                    // not kept.
                    geoTransformations =
                        new List<string>(SelectedEsriLayer.GeoTransformations);
                    geoTransformations.Insert(0, JallenexLayerViewModel.DefaultGeoTransformation);
                }
                else
                {
                    geoTransformations = new List<string>();
                }

                return geoTransformations;
            }
        }
    }
}

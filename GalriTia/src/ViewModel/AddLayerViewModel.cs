/*
 * Drives a dialog for adding a layer. It learns a key, an organization and a collection of
 * EsriLayer items from the default messenger, and it becomes visible when the string "Show"
 * arrives under the token "AddLayerViewModel". Picking a layer copies its name into the editable
 * ConnectLayerName, and each name change re-runs validation that sets warning or error states,
 * tooltips and the OK button. OK builds a PublishJob from the stored key, customer id and names,
 * sends it, hides the dialog and notifies JallenexLayersViewModel, while Cancel only hides it.
 */
namespace GalriTia.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Model;
    using Properties;
    using Utility;

    public class AddLayerViewModel : ViewModelBase
    {
        /// <summary>
        /// "Default" is both the first entry of GeoTransformations and the marker meaning no
        /// transformation goes on the job; it is a writable static, so changing it shifts both
        /// meanings at once.
        /// </summary>
        public static string DefaultGeoTransformation = "Default";

        internal static string ShowLayerNameMismatchWarning = "ShowLayerNameMismatchWarning";
        internal static string ShowLayerNameTruncatedWarning = "ShowLayerNameTruncatedWarning";
        internal static string ShowLayerInUseError = "ShowLayerInUseError";
        internal static string ShowLayerEmptyError = "ShowLayerEmptyError";
        internal static string ClearLayerNameWarning = "ClearLayerNameWarning";

        /// <summary>
        /// Raised by the RaisePropertyChanged override right after the base notification, carrying
        /// the same property name, so listeners here see every change this class announces.
        /// </summary>
        internal event System.ComponentModel.PropertyChangedEventHandler TestPropertyChanged;

        /// <summary>
        /// ConnectLayerNameWarning, ConnectLayerNameError and ArcMapLayerNameWarning are computed
        /// properties, so their names are raised from the validation state setters rather than from
        /// setters of their own.
        /// </summary>
        internal const string DialogVisibilityPropertyName = "DialogVisibility";
        internal const string EsriLayersPropertyName = "EsriLayers";
        internal const string SelectedEsriLayerPropertyName = "SelectedEsriLayer";
        internal const string GeoTransformationComboBoxVisibilityPropertyName = "GeoTransformationComboBoxVisibility";
        internal const string SelectedGeoTransformationPropertyName = "SelectedGeoTransformation";
        internal const string GeoTransformationsPropertyName = "GeoTransformations";
        internal const string IsOkButtonEnabledPropertyName = "IsOkButtonEnabled";
        internal const string ConnectLayerNamePropertyName = "ConnectLayerName";
        internal const string ConnectLayerNameWarningPropertyName = "ConnectLayerNameWarning";
        internal const string ConnectLayerNameErrorPropertyName = "ConnectLayerNameError";
        internal const string ArcMapLayerNameWarningPropertyName = "ArcMapLayerNameWarning";

        internal static string ConnectLayerNameToolTipPropertyName = "ConnectLayerNameToolTip";
        internal static string ArcMapLayerNameToolTipPropertyName = "ArcMapLayerNameToolTip";

        /// <summary>
        /// Filled only by the messenger callbacks and copied into the PublishJob on OK; if no
        /// message has arrived they are still null when OK runs.
        /// </summary>
        private string _key;
        private string _organizationId;

        private Visibility _dialogVisibility;

        private ICollection<EsriLayer> _esriLayers;
        private EsriLayer _selectedEsriLayer;

        private bool _isOkButtonEnabled;

        /// <summary>
        /// Starts at the default marker, so pressing OK without picking a transformation leaves
        /// job.GeoTransformation unset.
        /// </summary>
        private string _selectedGeoTransformation = DefaultGeoTransformation;
        /// <summary>
        /// Overwritten on every read of GeoTransformations, so a list assigned through the setter
        /// lasts only until the next get.
        /// </summary>
        private ICollection<string> _geoTransformations;

        private string _connectLayerName;
        private string _connectLayerNameToolTip;
        private string _arcMapLayerNameToolTip;
        /// <summary>
        /// Only Error blocks OK through UpdateOkButton; Warning only turns on a visible indicator.
        /// </summary>
        private ValidationState _connectLayerNameValidationState;
        private ValidationState _arcMapLayerNameValidationState;

        /// <summary>
        /// The string registration uses a token, so plain string messages sent without
        /// "AddLayerViewModel" never reach OnStringMessage.
        /// </summary>
        public AddLayerViewModel()
        {
            Messenger.Default.Register<AuthenticateData>(this, OnAuthenticateData);
            Messenger.Default.Register<Organization>(this, OnOrganization);
            Messenger.Default.Register<ICollection<EsriLayer>>(this, OnEsriLayers);

            CancelCommand = new RelayCommand(OnCancel);
            OkCommand = new RelayCommand(OnOk);

            Messenger.Default.Register<string>(this, "AddLayerViewModel", OnStringMessage);
            // The default Visibility is Visible, so this assignment counts as a change: it raises
            // the event, disables OK and resets validation before any layer is chosen.
            DialogVisibility = Visibility.Collapsed;
        }

        public RelayCommand CancelCommand { get; set; }
        public RelayCommand OkCommand { get; set; }

        public Visibility DialogVisibility
        {
            get
            {
                return _dialogVisibility;
            }
            set
            {
                // Setting the same visibility again returns here, so repeated Show messages do not
                // reset an open dialog.
                if (_dialogVisibility == value)
                {
                    return;
                }

                _dialogVisibility = value;
                RaisePropertyChanged(DialogVisibilityPropertyName);

                // Every real show or hide disables OK; it comes back only when the
                // ConnectLayerName setter runs again through a layer pick or an edit.
                IsOkButtonEnabled = false;
                ResetValidationState();
            }
        }

        public ICollection<EsriLayer> EsriLayers
        {
            get
            {
                return _esriLayers;
            }
            set
            {
                // Reference comparison, so sending the same collection instance raises nothing
                // here, though OnEsriLayers still clears the selection.
                if (ReferenceEquals(_esriLayers, value))
                {
                    return;
                }

                _esriLayers = value;
                RaisePropertyChanged(EsriLayersPropertyName);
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
                if (ReferenceEquals(_selectedEsriLayer, value))
                {
                    return;
                }

                _selectedEsriLayer = value;
                // Disables OK at once for a null layer; the empty-name error set further down
                // keeps it disabled.
                if (ReferenceEquals(_selectedEsriLayer, null))
                {
                    IsOkButtonEnabled = false;
                }
                RaisePropertyChanged(SelectedEsriLayerPropertyName);

                // GeoTransformations is derived from the selected layer, so listeners must re-read
                // it after the selection changes.
                RaisePropertyChanged(GeoTransformationsPropertyName);
                // A choice that the new layer does not offer falls back to the default. With no
                // layer the list is empty, so the selection always resets in that case.
                if (!GeoTransformations.Contains(SelectedGeoTransformation))
                {
                    SelectedGeoTransformation = DefaultGeoTransformation;
                }

                // Clears old states before the name assignment below re-validates; with no layer
                // this leaves only the empty-name error, so OK stays disabled.
                ResetValidationState();
                ConnectLayerName = SelectedEsriLayer != null ? SelectedEsriLayer.LayerName : "";
            }
        }

        /// <summary>
        /// Tooltips are left as they were; only the two states go back to Ok.
        /// </summary>
        private void ResetValidationState()
        {
            ConnectLayerNameValidationState = ValidationState.Ok;
            ArcMapLayerNameValidationState = ValidationState.Ok;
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
            }
        }

        public ICollection<string> GeoTransformations
        {
            get
            {
                if (SelectedEsriLayer != null)
                {
                    // The layer's GeoTransformations must not be null, because the List
                    // constructor throws on null. For a layer offering "A" and "B" the result is
                    // "Default", "A", "B".
                    var geoTransformations = new List<string>(SelectedEsriLayer.GeoTransformations);
                    geoTransformations.Insert(0, DefaultGeoTransformation);
                    _geoTransformations = geoTransformations;
                }
                else
                {
                    _geoTransformations = new List<string>();
                }

                return _geoTransformations;
            }
            set
            {
                if (ReferenceEquals(_geoTransformations, value))
                {
                    return;
                }

                _geoTransformations = value;
                RaisePropertyChanged(GeoTransformationsPropertyName);
            }
        }

        public bool IsOkButtonEnabled
        {
            get
            {
                return _isOkButtonEnabled;
            }
            set
            {
                if (_isOkButtonEnabled == value)
                {
                    return;
                }

                _isOkButtonEnabled = value;
                RaisePropertyChanged(IsOkButtonEnabledPropertyName);
            }
        }

        /// <summary>
        /// Limits ConnectLayerName in its setter and marks source layer names that are longer than
        /// this.
        /// </summary>
        public static int MaxConnectLayerNameLength
        {
            get
            {
                return 45;
            }
        }

        public string ConnectLayerName
        {
            get
            {
                return _connectLayerName;
            }
            set
            {
                // The value must not be null, since Length is read before any check; a
                // 60-character entry is cut to its first 45 characters.
                string newName = value;
                if (newName.Length > MaxConnectLayerNameLength)
                {
                    newName = newName.Substring(0, MaxConnectLayerNameLength);
                }

                // Computed before the assignment, because only a change of the stored value raises
                // the notification.
                var changed = _connectLayerName != newName;
                _connectLayerName = newName;

                // Order matters: the mismatch check sets Ok or Warning and so clears an earlier
                // Error, and the two error checks that follow can only raise it to Error. When
                // several apply, the tooltip of the last one wins.
                WarnIfLayerNamesDoNotMatch();
                ErrorIfLayerNameIsInUse();
                ErrorIfLayerNameIsEmpty();

                UpdateOkButton();
                if (changed)
                {
                    RaisePropertyChanged(ConnectLayerNamePropertyName);
                }
            }
        }

        private void WarnIfLayerNamesDoNotMatch()
        {
            // With no selected layer both states keep whatever ResetValidationState or earlier
            // calls left.
            if (SelectedEsriLayer != null)
            {
                // A source name longer than the limit can never equal the truncated
                // ConnectLayerName, so it also always gives the mismatch warning below.
                if (SelectedEsriLayer.LayerName.Length > MaxConnectLayerNameLength)
                {
                    ArcMapLayerNameToolTip = Properties.Resources.LayerNameTruncatedWarning;
                    ArcMapLayerNameValidationState = ValidationState.Warning;
                }
                else
                {
                    ArcMapLayerNameToolTip = "";
                    ArcMapLayerNameValidationState = ValidationState.Ok;
                }

                if (ConnectLayerName != SelectedEsriLayer.LayerName)
                {
                    ConnectLayerNameToolTip = Resources.LayerNameMismatchWarning;
                    ConnectLayerNameValidationState = ValidationState.Warning;
                }
                else
                {
                    ConnectLayerNameToolTip = "";
                    ConnectLayerNameValidationState = ValidationState.Ok;
                }
            }
        }

        /// <summary>
        /// Compares the entered name only after DisplayNameToJallenexDatabaseName converts it, by
        /// exact string match against the names from the extension, and puts that converted name
        /// into the tooltip.
        /// </summary>
        private void ErrorIfLayerNameIsInUse()
        {
            var jallenexLayerNames = RalteniaExtension.GetExtension().JallenexLayerNames.ToList();
            var dbName = LayerNameFixerUpper.DisplayNameToJallenexDatabaseName(ConnectLayerName);
            if (jallenexLayerNames.Contains(dbName))
            {
                ConnectLayerNameToolTip = String.Format(Resources.LayerNameInUseError, dbName);
                ConnectLayerNameValidationState = ValidationState.Error;
            }
        }

        /// <summary>
        /// Runs last, so for an empty name its tooltip replaces any in-use message.
        /// </summary>
        private void ErrorIfLayerNameIsEmpty()
        {
            if (String.IsNullOrEmpty(ConnectLayerName))
            {
                ConnectLayerNameToolTip = Resources.LayerNameIsEmpty;
                ConnectLayerNameValidationState = ValidationState.Error;
            }
        }

        /// <summary>
        /// Warnings keep OK enabled. This class only ever sets the source-name state to Ok or
        /// Warning, so the connect name state is what turns OK off.
        /// </summary>
        private void UpdateOkButton()
        {
            IsOkButtonEnabled = ArcMapLayerNameValidationState != ValidationState.Error &&
                                ConnectLayerNameValidationState != ValidationState.Error;
        }

        internal ValidationState ConnectLayerNameValidationState
        {
            get
            {
                return _connectLayerNameValidationState;
            }
            // One state feeds two visibility properties, so both names are raised on each change.
            set
            {
                if (_connectLayerNameValidationState == value)
                {
                    return;
                }

                _connectLayerNameValidationState = value;
                RaisePropertyChanged(ConnectLayerNameWarningPropertyName);
                RaisePropertyChanged(ConnectLayerNameErrorPropertyName);
            }
        }

        internal ValidationState ArcMapLayerNameValidationState
        {
            get
            {
                return _arcMapLayerNameValidationState;
            }
            set
            {
                if (_arcMapLayerNameValidationState == value)
                {
                    return;
                }

                _arcMapLayerNameValidationState = value;
                RaisePropertyChanged(ArcMapLayerNameWarningPropertyName);
            }
        }

        public Visibility ConnectLayerNameWarning
        {
            get
            {
                // Hidden rather than Collapsed, so WPF keeps the indicator's layout space whether
                // or not it shows.
                return _connectLayerNameValidationState == ValidationState.Warning ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility ConnectLayerNameError
        {
            get
            {
                return _connectLayerNameValidationState == ValidationState.Error ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility ArcMapLayerNameWarning
        {
            get
            {
                return _arcMapLayerNameValidationState == ValidationState.Warning ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public string ConnectLayerNameToolTip
        {
            get
            {
                return _connectLayerNameToolTip;
            }
            set
            {
                if (_connectLayerNameToolTip == value)
                {
                    return;
                }

                _connectLayerNameToolTip = value;
                RaisePropertyChanged(ConnectLayerNameToolTipPropertyName);
            }
        }

        public string ArcMapLayerNameToolTip
        {
            get
            {
                return _arcMapLayerNameToolTip;
            }
            set
            {
                if (_arcMapLayerNameToolTip == value)
                {
                    return;
                }

                _arcMapLayerNameToolTip = value;
                RaisePropertyChanged(ArcMapLayerNameToolTipPropertyName);
            }
        }

        /// <summary>
        /// Listeners of TestPropertyChanged get each notification only after those of the base
        /// event.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            if (TestPropertyChanged != null)
            {
                TestPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnAuthenticateData(AuthenticateData data)
        {
            _key = data.Key;
        }

        private void OnOrganization(Organization organization)
        {
            _organizationId = organization.CustomerId;
        }

        /// <summary>
        /// Clearing the selection after a new list arrives runs the null branch of the
        /// SelectedEsriLayer setter (empty name, error state, OK disabled), unless the selection
        /// was already null.
        /// </summary>
        private void OnEsriLayers(ICollection<EsriLayer> esriLayers)
        {
            EsriLayers = esriLayers;

            SelectedEsriLayer = null;
        }

        private void OnStringMessage(string message)
        {
            // Any other string is ignored; hiding goes only through Cancel, OK or another
            // visibility change.
            if (message == "Show")
            {
                DialogVisibility = Visibility.Visible;
            }
        }

        private void OnCancel()
        {
            DialogVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Dereferences _selectedEsriLayer, so a layer must be selected. The entered name is the
        /// display name, and its database form, the one checked for use, is the database name.
        /// </summary>
        private void OnOk()
        {
            var job = new PublishJob
            {
                Key = _key,
                CustomerId = _organizationId,

                NewLayer = true,

                ClientDisplayName = _selectedEsriLayer.LayerName,
                PolDisplayName = ConnectLayerName,
                PolDatabaseName = LayerNameFixerUpper.DisplayNameToJallenexDatabaseName(ConnectLayerName),

                Data = true,
                Symbology = true,

                StatusId = PublishJob.JobStatusId.Starting
            };

            // Only a real choice is put on the job; the default marker leaves the field as
            // PublishJob sets it.
            if (_selectedGeoTransformation != DefaultGeoTransformation)
            {
                job.GeoTransformation = _selectedGeoTransformation;
            }

            // The job is sent before hiding, because hiding resets the OK button and the
            // validation state. JallenexLayersViewModel is then told by token that a job was
            // submitted.
            Messenger.Default.Send(job);

            DialogVisibility = Visibility.Collapsed;
            // Sent with a token, so only recipients registered for "JallenexLayersViewModel"
            // receive it.
            Messenger.Default.Send("JobSubmitted", "JallenexLayersViewModel");
        }
    }
}

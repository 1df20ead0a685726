using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalriTia.Model;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalriTia.ViewModel
{
	/// <summary>
	/// This class contains properties that a View can data bind to.
	/// <para>
	/// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
	/// </para>
	/// <para>
	/// You can also use Blend to data bind with the tool's support.
	/// </para>
	/// <para>
	/// See http://www.galasoft.ch/mvvm/getstarted
	/// </para>
	/// </summary>
	public class RepublishViewModel : ViewModelBase
	{
		private string _errorMessage;

		private const string SymbologyOnlyPropertyName = "SymbologyOnly";
		private string _key;
		private string _organizationId;
		private bool _symbologyOnly;

		private const string DialogVisibilityPropertyName = "DialogVisibility";
		private Visibility _dialogVisibility;

		private const string EsriLayersPropertyName = "EsriLayers";
		private ICollection<EsriLayer> _esriLayers;

		private const string JallenexLayersPropertyName = "JallenexLayers";
		private ICollection<JallenexLayerViewModel> _jallenexLayers;

		private const string SelectedJallenexLayersPropertyName = "SelectedJallenexLayers";
		private JallenexLayerCollection _selectedJallenexLayers;

		private const string IsOkButtonEnabledPropertyName = "IsOkButtonEnabled";
		private bool _isOkButtonEnabled = true;

		private const string UpdateLayerListVisibilityPropertyName = "UpdateLayerListVisibility";
		private Visibility _updateLayerListVisibility = Visibility.Collapsed;

		private const string UpdateSymbologyListVisibilityPropertyName = "UpdateSymbologyListVisibility";
		private Visibility _updateSymbologyListVisibility = Visibility.Collapsed;

		private const string UpdateErrorMessageVisibilityPropertyName = "UpdateErrorMessageVisibility";
		private Visibility _updateErrorMessageVisibility = Visibility.Collapsed;

		private const string UpdateErrorMessagePropertyName = "UpdateErrorMessage";

		/// <summary>
		/// Initializes a new instance of the RepublishViewModel class.
		/// </summary>
		public RepublishViewModel()
		{
			// This handler is registered twice for the same message, so OnEsriLayers runs twice
			// per send. That is harmless only because it just assigns the same reference.
			Messenger.Default.Register<ICollection<EsriLayer>>(this, OnEsriLayers);

			CancelCommand = new RelayCommand(OnCancel);
			OkCommand = new RelayCommand(OnOk);

			Messenger.Default.Register<AuthenticateData>(this, OnAuthenticateData);
			Messenger.Default.Register<Organization>(this, OnOrganization);
			Messenger.Default.Register<string>(this, "RepublishViewModel", OnStringMessage);

			Messenger.Default.Register<ICollection<EsriLayer>>(this, OnEsriLayers);
			Messenger.Default.Register<ICollection<JallenexLayerViewModel>>(this, OnJallenexLayers);

			DialogVisibility = Visibility.Collapsed;
		}
		
		public RelayCommand CancelCommand { get; set; }

        public RelayCommand OkCommand { get; set; }

        /// <summary>
        /// Gets and sets the SymbologyOnly property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SymbologyOnly
        {
            get
            {
                return _symbologyOnly;
            }

            set
            {
                if (_symbologyOnly == value)
                {
                    return;
                }

                _symbologyOnly = value;
                RaisePropertyChanged(SymbologyOnlyPropertyName);
            }
        }

		/// <summary>
		/// Gets and sets the DialogVisibility property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
		public Visibility DialogVisibility
		{
			get
			{
				return _dialogVisibility;
			}

			set
			{
				if (_dialogVisibility == value)
				{
					return;
				}

				_dialogVisibility = value;
				RaisePropertyChanged(DialogVisibilityPropertyName);
			}
		}

		/// <summary>
		/// Gets and sets the EsriLayers property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
		public ICollection<EsriLayer> EsriLayers
		{
			get
			{
				return _esriLayers;
			}

			set
			{
				if (_esriLayers == value)
				{
					return;
				}

				_esriLayers = value;
				RaisePropertyChanged(EsriLayersPropertyName);
			}
		}

		/// <summary>
		/// Gets and sets the JallenexLayers property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
		public ICollection<JallenexLayerViewModel> JallenexLayers
		{
			get
			{
				return _jallenexLayers;
			}

			set
			{
				if (_jallenexLayers == value)
				{
					return;
				}

				_jallenexLayers = value;
				RaisePropertyChanged(JallenexLayersPropertyName);
			}
		}

		/// <summary>
		/// Gets and sets the SelectedJallenexLayers property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
		public JallenexLayerCollection SelectedJallenexLayers
		{
			get
			{
				return _selectedJallenexLayers;
			}

			set
			{
				if (_selectedJallenexLayers == value)
				{
					return;
				}

				_selectedJallenexLayers = value;
				RaisePropertyChanged(SelectedJallenexLayersPropertyName);
			}
		}

		/// <summary>
		/// Gets and sets the IsOkButtonEnabled property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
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
        /// Gets and sets the UpdateLayerListVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility UpdateLayerListVisibility
        {
            get
            {
                return _updateLayerListVisibility;
            }

            set
            {
                if (_updateLayerListVisibility == value)
                {
                    return;
                }

                _updateLayerListVisibility = value;
                RaisePropertyChanged(UpdateLayerListVisibilityPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the UpdateSymbologyListVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility UpdateSymbologyListVisibility
        {
            get
            {
                return _updateSymbologyListVisibility;
            }

            set
            {
                if (_updateSymbologyListVisibility == value)
                {
                    return;
                }

                _updateSymbologyListVisibility = value;
                RaisePropertyChanged(UpdateSymbologyListVisibilityPropertyName);
            }
        }
		
		public string UpdateErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			
			set
			{
				if (_errorMessage == value)
				{
					return;
				}
				_errorMessage = value;
				RaisePropertyChanged(UpdateErrorMessagePropertyName);
			}
		}

        /// <summary>
        /// Gets and sets the UpdateErrorMessageVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility UpdateErrorMessageVisibility
        {
            get
            {
                return _updateErrorMessageVisibility;
            }

            set
            {
                if (_updateErrorMessageVisibility == value)
                {
                    return;
                }

                _updateErrorMessageVisibility = value;
                RaisePropertyChanged(UpdateErrorMessageVisibilityPropertyName);
            }
        }

        private void OnStringMessage(string message)
        {
            // Only these two messages open the dialog; any other string on this token is ignored
            // before any state changes.
            if (message == "RepublishData")
            {
                SymbologyOnly = false;
            }
            else if (message == "RepublishSymbology")
            {
                SymbologyOnly = true;
            }
            else
            {
                return;
            }
            UpdateLayerListVisibility = SymbologyOnly ? Visibility.Collapsed : Visibility.Visible;
            UpdateSymbologyListVisibility = SymbologyOnly ? Visibility.Visible : Visibility.Collapsed;
            UpdateErrorMessageVisibility = Visibility.Collapsed;
            // The selection is rebuilt before the dialog becomes visible, so it never shows the
            // previous run's layers.
            LoadSelectedJallenexLayers();
            DialogVisibility = Visibility.Visible;
        }

		private void LoadSelectedJallenexLayers()
		{
			SelectedJallenexLayers = new JallenexLayerCollection();
			foreach (var layer in JallenexLayers)
			{
				if (layer.IsSelected)
				{
					// Each selected layer is paired in advance with the map layer whose name
					// matches its ClientDisplayName, or with null when none matches.
					layer.SelectedEsriLayer = GetEsriLayer(layer.Model.ClientDisplayName);
					SelectedJallenexLayers.Add(layer);				
				}
			}
			// A new collection and handler are created on each opening, so handlers left on
			// earlier collections do not affect this one.
			((INotifyPropertyChanged)_selectedJallenexLayers).PropertyChanged += delegate {
				EnableDisableOkButton();
			};
		}

		private EsriLayer GetEsriLayer(string name)
		{
			EsriLayer ret = null;
			// A null EsriLayers list would throw here; this relies on a map layer list having been
			// sent before the dialog opens. On duplicate names the first match wins.
			foreach (var layer in EsriLayers)
			{
				if (layer.LayerName == name)
				{
					ret = layer;
					break;
				}
			}
			return ret;
		}

		private void OnAuthenticateData(AuthenticateData data)
		{
			_key = data.Key;
		}

		private void OnOrganization(Organization organization) {
			_organizationId = organization.CustomerId;
		}

		private void OnEsriLayers(ICollection<EsriLayer> esriLayers)
		{
			EsriLayers = esriLayers;
		}

		private void OnJallenexLayers(ICollection<JallenexLayerViewModel> jallenexLayers)
		{
			JallenexLayers = jallenexLayers;
		}

		private void OnCancel()
		{
			DialogVisibility = Visibility.Collapsed;
		}

		private void EnableDisableOkButton()
		{
			bool enabled = true;
			foreach (var layer in _selectedJallenexLayers)
			{
				// OK is disabled while any selected layer has a null or empty ClientDisplayName.
				if (String.IsNullOrEmpty(layer.Model.ClientDisplayName))
				{
					enabled = false;
					break;
				}
			}
			IsOkButtonEnabled = enabled;
		}
	
		private void OnOk()
		{	
			UpdateErrorMessage = "";
			UpdateErrorMessageVisibility = Visibility.Hidden;
			foreach (var layer in _selectedJallenexLayers)
			{
				// All layers are checked before any job is sent, so a missing pairing submits
				// nothing rather than only some of the jobs.
				if (layer.SelectedEsriLayer == null)
				{
					UpdateErrorMessage = "Please select all Arcmap layer/s";
					UpdateErrorMessageVisibility = Visibility.Visible;
					return;
				}
			}
			
			foreach (var layer in _selectedJallenexLayers)
			{
				try
				{
					// Jobs always republish the symbology; the data is sent as well only for a
					// data republish.
					var publishJob = new PublishJob
					{
						Key = _key,
						CustomerId = _organizationId,
						NewLayer = false,
						ClientDisplayName = layer.SelectedEsriLayer.LayerName,
						PolDisplayName = layer.Model.DisplayName,
						PolDatabaseName = layer.Model.LayerName,
						Data = !_symbologyOnly,
						Symbology = true,
						StatusId = PublishJob.JobStatusId.Starting
					};
                    // Only a non-default transformation is set on the job, so the default leaves
                    // GeoTransformation unassigned.
                    if (layer.SelectedGeoTransformation != JallenexLayerViewModel.DefaultGeoTransformation)
                    {
                        publishJob.GeoTransformation = layer.SelectedGeoTransformation;
                    }
					Messenger.Default.Send<PublishJob>(publishJob);
				}
				catch (Exception)
				{
				}
			}
			DialogVisibility = Visibility.Collapsed;
			// The layer list clears its selection after submission, even if some jobs failed.
			Messenger.Default.Send<string>("JobSubmitted", "JallenexLayersViewModel");
		}
	}
}

/*
 * Lists the hosted layers of the chosen organization next to the current map's layers, and keeps
 * the action buttons in step with which hosted layers are selected. An Organization message stores
 * the organization and asks the hosted data service for its layers. The callback keeps the
 * published ones, sorts them by name, stores them and broadcasts them to RepublishViewModel. Map
 * layers come from the analyze service's callback, which stores and broadcasts them the same way.
 * The update and add commands refresh the map layers first and then signal the dialog view models
 * by string messages. The session key set from AuthenticateData is shared by the fetch, map and
 * logout paths.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalriTia.Model;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ArcMapUI;
using System.Windows.Forms;
using GalriTia.Properties;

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
	public class JallenexLayersViewModel : ViewModelBase
	{		
		/// <summary>
		/// Services used for logout, fetching hosted layers and reading the map's layers; all three
		/// are injected and never replaced.
		/// </summary>
		private readonly IAuthenticateService _authenticateService;
		private readonly IHostedDataService _hostedDataModel;
		private readonly IAnalyzeMapService _analyzeMapModel;

		private const string KeyPropertyName = "Key";
		private string _key;

		private const string JallenexLayersPropertyName = "JallenexLayers";
		private ICollection<JallenexLayerViewModel> _jallenexLayers = new List<JallenexLayerViewModel>();

        private const string EsriLayersPropertyName = "EsriLayers";
		private ICollection<EsriLayer> _esriLayers = new List<EsriLayer>();

        private const string SelectAllPropertyName = "SelectAll";
        private bool _selectAll = false;

        private const string IsAddLayerEnabledPropertyName = "IsAddLayerEnabled";
        private bool _isAddLayerEnabled;

        private const string IsUpdateLayersEnabledPropertyName = "IsUpdateLayersEnabled";
        private bool _isUpdateLayersEnabled;

        private const string IsUpdateSymbologiesEnabledPropertyName = "IsUpdateSymbologiesEnabled";
        private bool _isUpdateSymbologiesEnabled;

        private const string IsRemoveLayersEnabledPropertyName = "IsRemoveLayersEnabled";
        private bool _isRemoveLayersEnabled;

        /// <summary>
        /// Kept from the last Organization message so RefreshLayerList can query the same
        /// organization again without a new message.
        /// </summary>
        private Organization _selectedOrganization;

        /// <summary>
        /// Token for refresh requests: any string sent with this token triggers RefreshLayerList,
        /// and the payload itself is ignored.
        /// </summary>
        public static string RefreshLayerListMessage = "RefreshLayerList";

		/// <summary>
		/// Initializes a new instance of the JallenexLayersViewModel class.
		/// </summary>
		public JallenexLayersViewModel(IAuthenticateService authenticateService,  IHostedDataService hostedDataModel, IAnalyzeMapService analyzeMapModel)
		{
			_authenticateService = authenticateService;
			_analyzeMapModel = analyzeMapModel;
			_hostedDataModel = hostedDataModel;
			
			// The add-in receives the session key from this message; OnMapsChanged and
			// GetJallenexLayers pass it on, and Logout clears it.
			Messenger.Default.Register<AuthenticateData>(this, ReceiveKey);
			// Choosing an organization starts a hosted-layer fetch for it.
			Messenger.Default.Register<Organization>(this, GetJallenexLayers);
			// Every PropertyChangedMessage<bool> from any sender arrives here; the handler filters
			// it down to IsSelected changes.
			Messenger.Default.Register<PropertyChangedMessage<bool>>(this, HandleLayerSelectedPropertyChanged);
			// RepublishViewModel.OnOk sends "JobSubmitted" with this token once jobs are queued,
			// which clears the selection here.
			Messenger.Default.Register<string>(this, "JallenexLayersViewModel", OnStringMessage);
			Messenger.Default.Register<string>(this, RefreshLayerListMessage, (x) => RefreshLayerList());
			
			RefreshLayerListCommand = new RelayCommand(RefreshLayerList);
			AddLayerCommand = new RelayCommand(AddLayer);
			UpdateLayersCommand = new RelayCommand(UpdateLayers);
			UpdateSymbologiesCommand = new RelayCommand(UpdateSymbologies);
		}
		
		public RelayCommand RefreshLayerListCommand { get; set; }
		
		public RelayCommand AddLayerCommand { get; set; }

        public RelayCommand UpdateLayersCommand { get; set; }

        public RelayCommand UpdateSymbologiesCommand { get; set; }

		/// <summary>
		/// Gets and sets the Key property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
		public string Key
		{
			get
			{
				return _key;
			}

			set
			{
				if (_key == value)
				{
					return;
				}
				_key = value;
				RaisePropertyChanged(KeyPropertyName);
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
        /// Gets and sets the SelectAll property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SelectAll
        {
            get
            {
                return _selectAll;
            }

            set
            {
                if (_selectAll == value)
                {
                    return;
                }
                _selectAll = value;
                RaisePropertyChanged(SelectAllPropertyName);
                // Pushes the new value onto every listed layer, so checking the header selects or
                // clears all rows at once.
                SelectAllLayers();
            }
        }

        /// <summary>
        /// Gets and sets the IsAddLayerEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsAddLayerEnabled
        {
            get
            {
                return _isAddLayerEnabled;
            }

            set
            {
                if (_isAddLayerEnabled == value)
                {
                    return;
                }
                _isAddLayerEnabled = value;
                RaisePropertyChanged(IsAddLayerEnabledPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the IsUpdateLayersEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsUpdateLayersEnabled
        {
            get
            {
                return _isUpdateLayersEnabled;
            }

            set
            {
                if (_isUpdateLayersEnabled == value)
                {
                    return;
                }
                _isUpdateLayersEnabled = value;
                RaisePropertyChanged(IsUpdateLayersEnabledPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the IsUpdateSymbologiesEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsUpdateSymbologiesEnabled
        {
            get
            {
                return _isUpdateSymbologiesEnabled;
            }

            set
            {
                if (_isUpdateSymbologiesEnabled == value)
                {
                    return;
                }
                _isUpdateSymbologiesEnabled = value;
                RaisePropertyChanged(IsUpdateSymbologiesEnabledPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the IsRemoveLayersEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsRemoveLayersEnabled
        {
            get
            {
                return _isRemoveLayersEnabled;
            }

            set
            {
                if (_isRemoveLayersEnabled == value)
                {
                    return;
                }
                _isRemoveLayersEnabled = value;
                RaisePropertyChanged(IsRemoveLayersEnabledPropertyName);
            }
        }
		
		public void OnMapsChanged()
		{
			// Map changes before a key has arrived, or after Logout cleared it, fetch nothing.
			if (!String.IsNullOrEmpty(_key))
			{
				GetMapLayers();
			}
		}
		
		public void GetMapLayers()
		{
			// The result arrives through OnGetMapLayersCompleted, which stores the layers and
			// rebroadcasts them.
			_analyzeMapModel.GetMapLayers(OnGetMapLayersCompleted);
		}
		
		public void OnShutdown()
		{
			Logout();
		}

        private void SelectAllLayers()
        {
            foreach (var layer in _jallenexLayers)
            {
                layer.IsSelected = SelectAll;
            }
        }

        private void HandleLayerSelectedPropertyChanged(PropertyChangedMessage<bool> msg)
        {
            if (msg.PropertyName == "IsSelected")
            {
                EnableDisableButtons();
            }
        }

        /// <summary>
        /// Add and update are mutually exclusive: with one of three layers selected, Add is
        /// disabled and both update buttons are enabled. With none selected, including an empty
        /// list, only Add is enabled.
        /// </summary>
        private void EnableDisableButtons()
        {
            if (IsALayerSelected())
            {
                IsAddLayerEnabled = false;
                IsUpdateLayersEnabled = true;
                IsUpdateSymbologiesEnabled = true;
            }
            else
            {
                IsAddLayerEnabled = true;
                IsUpdateLayersEnabled = false;
                IsUpdateSymbologiesEnabled = false;
            }
        }

        private bool IsALayerSelected()
        {
            bool ret = false;
            // Stops at the first selected layer; an empty list yields false.
            foreach (var layer in _jallenexLayers)
            {
                if (layer.IsSelected)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

		private void GetJallenexLayers(Organization selectedOrganization)
		{
		    _selectedOrganization = selectedOrganization;
            GetJallenexLayers();
		}

        private void GetJallenexLayers()
        {
            // Before any Organization message has arrived, a refresh does nothing.
            if (_selectedOrganization != null)
            {
                // Passes the key held at call time together with the organization's CustomerId.
                _hostedDataModel.GetLayers(_key, _selectedOrganization.CustomerId, OnGetLayersCompleted);
            }
        }

        private void OnGetLayersCompleted(ICollection<JallenexLayer> jallenexLayers, string errorCode, string errorMessage)
		{
			// On a non-empty error code the message is shown and the previous list and button
			// states stay as they were.
			if (!String.IsNullOrEmpty(errorCode)) {
				MessageBox.Show(errorMessage);
				return;
			}
            List<JallenexLayerViewModel> viewModels = new List<JallenexLayerViewModel>();
            foreach (var model in jallenexLayers)
            {
                // Only layers whose status is exactly "published" are listed; any other status,
                // including a different case, is dropped.
                if (model.Status == "published")
                {
                    viewModels.Add(new JallenexLayerViewModel(model));
                }
            }
            // Sorts by display name with string CompareTo, so "Roads" and "Parcels" come out as
            // Parcels, Roads.
            viewModels.Sort((JallenexLayerViewModel x, JallenexLayerViewModel y) => { return x.Model.DisplayName.CompareTo(y.Model.DisplayName); });
            // A new list instance is assigned, so the setter's reference check sees a change and
            // raises PropertyChanged. Filling the old list in place would not notify the view.
            JallenexLayers = viewModels;
            // Button states are recomputed because the old selection flags belonged to the view
            // models that were just replaced.
            EnableDisableButtons();
            // RepublishViewModel.OnJallenexLayers receives this same list, so its dialog reads the
            // IsSelected flags of these exact instances.
            Messenger.Default.Send<ICollection<JallenexLayerViewModel>>(viewModels);
		}

		private void ReceiveKey(AuthenticateData data) {
			// Writes the field directly, so no PropertyChanged is raised for Key.
			_key = data.Key;
		}

		private void OnGetMapLayersCompleted(ICollection<EsriLayer> esriLayers)
		{
			EsriLayers = esriLayers;
			// RepublishViewModel.OnEsriLayers stores these, and its GetEsriLayer matches hosted
			// layers against them by layer name.
			Messenger.Default.Send<ICollection<EsriLayer>>(esriLayers);
		}
		
		private void RefreshLayerList()
		{
			GetJallenexLayers();
		}

        private void AddLayer()
        {
            // Requests a fresh map-layer list before the Maplex check decides between the error
            // box and the add dialog.
            GetMapLayers();
            if (DataFrameIsUsingMaplex())
            {
                DisplayMaplexError();
            }
            else
            {
                DisplayAddLayerDialog();
            }
        }

        private bool DataFrameIsUsingMaplex()
        {
            // Reads the map from the extension on each call, so the check reflects the data frame
            // as it is now.
            IMap map = RalteniaExtension.GetExtension().GetMap();
            AnalyzeMap analyzer = new AnalyzeMap(map);
            return analyzer.LabelEngine == LabelEngine.Maplex;
        }

        private void DisplayMaplexError()
        {
            MessageBox.Show(Resources.MaplexNotSupported, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void DisplayAddLayerDialog()
        {
            // The "Show" string is sent with the "AddLayerViewModel" token, so only a receiver
            // registered with that token gets it.
            Messenger.Default.Send<string>("Show", "AddLayerViewModel");
        }

        private void UpdateLayers()
        {
            GetMapLayers();
            // RepublishViewModel.OnStringMessage turns "RepublishData" into SymbologyOnly false,
            // so the jobs it builds carry both data and symbology.
            Messenger.Default.Send<string>("RepublishData", "RepublishViewModel");
        }

        private void UpdateSymbologies()
        {
            GetMapLayers();
            // "RepublishSymbology" sets SymbologyOnly true, which gives jobs with Data false and
            // Symbology true.
            Messenger.Default.Send<string>("RepublishSymbology", "RepublishViewModel");
        }

		private void Logout()
		{
			// Clearing the key after the service call means a second Logout does not call the
			// service again. It also stops OnMapsChanged from fetching.
			if (_key != null) {
				_authenticateService.Logout(_key);
				_key = null;
			}
		}

        private void OnStringMessage(string message)
        {
            if (message == "JobSubmitted")
            {
                // The explicit SelectAllLayers call is needed when SelectAll was already false. In
                // that case the setter returns early and would leave individually checked rows
                // selected.
                SelectAll = false;
                SelectAllLayers();
            }
        }
	}
}

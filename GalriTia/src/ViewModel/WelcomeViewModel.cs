using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalriTia.Model;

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
	public class WelcomeViewModel : ViewModelBase
	{
        private const string DialogVisibilityPropertyName = "DialogVisibility";
		private Visibility dialogVisibility;

		private IUserDataService userDataModel;
		private UserData userData;

        private const string DontShowAgainPropertyName = "DontShowAgain";
		private bool dontShowAgain;

		/// <summary>
		/// Initializes a new instance of the WelcomeViewModel class.
		/// </summary>
		public WelcomeViewModel(IUserDataService userDataModel)
		{
			this.userDataModel = userDataModel;
			
			Messenger.Default.Register<AuthenticateData>(this, OnAuthenticateData);
			
			OkCommand = new RelayCommand(OnOk);

			DialogVisibility = Visibility.Collapsed;
		}

		public RelayCommand OkCommand { get; set; }

        /// <summary>
        /// Gets and sets the DialogVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Visibility DialogVisibility
        {
            get
            {
                return dialogVisibility;
            }

            set
            {
                if (dialogVisibility == value)
                {
                    return;
                }

                dialogVisibility = value;
                RaisePropertyChanged(DialogVisibilityPropertyName);
            }
        }

        /// <summary>
        /// Gets and sets the DontShowAgain property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool DontShowAgain
        {
            get
            {
                return dontShowAgain;
            }

            set
            {
                if (dontShowAgain == value)
                {
                    return;
                }

                dontShowAgain = value;
                RaisePropertyChanged(DontShowAgainPropertyName);
            }
        }

		private void OnAuthenticateData(AuthenticateData data)
		{
			// The user settings are read again on each authentication, and the dialog stays hidden
			// when the user has suppressed it.
			userData = userDataModel.Read();
			if (!userData.SuppressWelcomeScreen)
			{
				DialogVisibility = Visibility.Visible;				
			}
		}

		private void OnOk()
		{
			// The settings are written only when the checkbox differs from the stored value, which
			// avoids needless writes. OK before any authentication would dereference a null
			// userData.
			if (userData.SuppressWelcomeScreen != DontShowAgain)
			{
				userData.SuppressWelcomeScreen = DontShowAgain;
				userDataModel.Write(userData);
			}
			
			DialogVisibility = Visibility.Collapsed;
		}
	}
}

/*
 * Shows a license agreement dialog at construction unless stored user data says it was already
 * accepted. Agreeing saves that flag through IUserDataService, hides the dialog and sends
 * "EulaAccepted" to the LogOnViewModel token; disagreeing shows a message box and leaves the
 * dialog open.
 */
namespace GalriTia.ViewModel
{
    using System.Windows;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Model;
    using Utilities;

    public class EulaViewModel : ViewModelBase
    {
        private const string DialogVisibilityPropertyName = "DialogVisibility";
        private const string FilePropertyName = "File";
        private Visibility dialogVisibility;
        private string file;
        private IUserDataService userDataModel;
        private UserData userData;

        public EulaViewModel(IUserDataService userDataModel, DirectoryManager directoryManager)
        {
            this.userDataModel = userDataModel;
            AgreeCommand = new RelayCommand(OnAgree);
            DisagreeCommand = new RelayCommand(OnDisagree);
            // The default Visibility is already Visible, so this returns early in the setter and
            // raises nothing.
            DialogVisibility = Visibility.Visible;
            userData = this.userDataModel.Read();
            // Returning here skips setting File, so File stays null when the screen is suppressed.
            if (userData.SuppressEulaScreen)
            {
                DialogVisibility = Visibility.Hidden;
                return;
            }

            // Joined to FileDir with a backslash, so FileDir is expected not to end with one.
            File = directoryManager.FileDir + "\\Jallenex_Software_License_Agreement_SFDC_130605.rtf";
        }

        public RelayCommand AgreeCommand { get; set; }

        public RelayCommand DisagreeCommand { get; set; }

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

        public string File
        {
            get
            {
                return file;
            }

            set
            {
                if (file == value)
                {
                    return;
                }

                file = value;
                RaisePropertyChanged(FilePropertyName);
            }
        }

        private void OnAgree()
        {
            // Changes the same UserData instance read in the constructor and writes the whole
            // object back, so its other fields are saved as they were read.
            userData.SuppressEulaScreen = true;
            userDataModel.Write(userData);

            DialogVisibility = Visibility.Collapsed;
            Messenger.Default.Send("EulaAccepted", "LogOnViewModel");
        }

        private void OnDisagree()
        {
            // Changes no state: the dialog stays visible and both commands remain usable.
            MessageBox.Show("You must agree to the End User License Agreement before you can use this software. If you do not agree with these conditions, please uninstall this AddIn.");
        }
    }
}

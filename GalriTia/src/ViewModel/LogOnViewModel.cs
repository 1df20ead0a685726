/*
 * Backs the log-on screen. It loads stored user credentials on creation and passes the entered
 * username and password to the authentication service. On success it keeps or clears the
 * credentials as RememberMe asks, writes them back, hides the log-on view and broadcasts the
 * authentication data through the MVVM Light messenger. IsAvailable is false while a request is
 * pending and true again once the callback runs. An "EulaAccepted" string message reloads user
 * data, and a LogoutData message resets the view model through Init.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalriTia.Model;
using Utilities;

namespace GalriTia.ViewModel
{
    public class LogOnViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Names passed to RaisePropertyChanged. They must match the property names for bindings to
        /// update.
        /// </summary>
        public const string IsAvailablePropertyName = "IsAvailable";
        public const string UsernamePropertyName = "Username";
        public const string RememberMePropertyName = "RememberMe";
        public const string ErrorCodePropertyName = "ErrorCode";
        public const string ErrorMessagePropertyName = "ErrorMessage";
        public const string LogOnVisibilityPropertyName = "LogOnVisibility";
        public const string VersionPropertyName = "Version";

        private bool isAvailable;
        private UserData userData;
        private string username;
        private bool suppressWelcomeScreen;
        private bool rememberMe;
        private string errorCode;
        private string errorMessage;
        private readonly IUserDataService userDataModel;
        private readonly IAuthenticateService authenticateModel;
        /// <summary>
        /// Holds the stored or entered password until authentication completes. GetPassword and a
        /// successful log-on clear it, but a failed log-on keeps it.
        /// </summary>
        private string password;
        private System.Windows.Visibility logOnVisibility;

        #endregion Properties

        #region Constructors

        public LogOnViewModel(IUserDataService userDataModel, IAuthenticateService authenticateModel)
        {
            this.userDataModel = userDataModel;
            this.authenticateModel = authenticateModel;
            // The token means only string messages sent with "LogOnViewModel" reach
            // OnStringMessage. LogoutData messages are received without a token.
            Messenger.Default.Register<string>(this, "LogOnViewModel", OnStringMessage);
            Messenger.Default.Register<LogoutData>(this, OnLogout);
            Init();
        }

        #endregion Constructors

        #region Public Methods

        public bool IsAvailable
        {
            get { return isAvailable; }

            set
            {
                // Every setter in this class returns early on an unchanged value, so
                // PropertyChanged fires only on real changes.
                if (isAvailable == value)
                {
                    return;
                }

                isAvailable = value;
                RaisePropertyChanged(IsAvailablePropertyName);
            }
        }

        public string Username
        {
            get { return username; }

            set
            {
                if (username == value)
                {
                    return;
                }

                username = value;
                RaisePropertyChanged(UsernamePropertyName);
            }
        }

        public bool RememberMe
        {
            get { return rememberMe; }

            set
            {
                if (rememberMe == value)
                {
                    return;
                }

                rememberMe = value;
                RaisePropertyChanged(RememberMePropertyName);
            }
        }

        public string ErrorCode
        {
            get { return errorCode; }

            set
            {
                if (errorCode == value)
                {
                    return;
                }

                errorCode = value;
                RaisePropertyChanged(ErrorCodePropertyName);
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }

            set
            {
                if (errorMessage == value)
                {
                    return;
                }

                errorMessage = value;
                RaisePropertyChanged(ErrorMessagePropertyName);
            }
        }

        public System.Windows.Visibility LogOnVisibility
        {
            get { return logOnVisibility; }

            set
            {
                if (logOnVisibility == value)
                {
                    return;
                }

                logOnVisibility = value;
                RaisePropertyChanged(LogOnVisibilityPropertyName);
            }
        }

        public string Version
        {
            // Read-only, built by prefixing "V" to ThisAddIn.Version. It never raises
            // PropertyChanged.
            get { return "V" + ThisAddIn.Version; }
        }

        /// <summary>
        /// Returns the password once and clears the field, so a second call returns an empty
        /// string.
        /// </summary>
        public string GetPassword()
        {
            string pwdCopy = password;
            password = String.Empty;
            return pwdCopy;
        }

        /// <summary>
        /// Disables the view through IsAvailable and keeps the password for the completion
        /// callback. It then starts authentication with the current Username, and the result
        /// arrives in OnGetAuthenticateDataCompleted.
        /// </summary>
        public void LogOn(string password)
        {
            ILogger logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>();
            logger.Trace("Attempting to log on");

            IsAvailable = false;
            this.password = password;
            authenticateModel.GetAuthenticateData(Username, password, OnGetAuthenticateDataCompleted);
        }

        #endregion Public Methods

        #region Private Methods

        private void OnStringMessage(string message)
        {
            if (message == "EulaAccepted")
            {
                LoadUserData();
            }
        }

        private void Init()
        {
            IsAvailable = false;
            LoadUserData();
            // RememberMe starts checked only when the stored user data supplied a non-empty
            // username.
            RememberMe = !String.IsNullOrEmpty(Username);
            IsAvailable = true;
            LogOnVisibility = System.Windows.Visibility.Visible;
        }

        private void LoadUserData()
        {
            // Replaces the cached userData instance and overwrites Username and the password field
            // with stored values, discarding anything typed. A later successful log-on writes back
            // into this instance.
            userData = userDataModel.Read();
            Username = userData.UserName;
            password = userData.Password;
            suppressWelcomeScreen = userData.SuppressWelcomeScreen;
        }

        private void OnGetAuthenticateDataCompleted(AuthenticateData data, string errorCode, string errorMessage)
        {
            // A null result, or one with an empty key, counts as failure. The error code and
            // message are shown, and the entered credentials stay in place.
            if (data == null || String.IsNullOrEmpty(data.Key))
            {
                ErrorCode = errorCode;
                ErrorMessage = errorMessage;
            }
            else
            {
                // Hide the logon and show the welcome screen
                LogOnVisibility = System.Windows.Visibility.Hidden; // hide it rather than set visibility to collapsed so that the logon window doesn't move around

                // Remember user info (if requested)
                if (!RememberMe)
                {
                    // Without RememberMe, the username and password are blanked, so the user data
                    // written below keeps neither.
                    Username = String.Empty;
                    password = String.Empty;
                }

                // Update all user data and save it
                userData.UserName = Username;
                userData.Password = password;

                // Write the data back out to disk
                userData.SuppressWelcomeScreen = suppressWelcomeScreen;
                // The field is cleared only after userData has taken its value, so the written
                // password is unaffected.
                password = String.Empty;
                userDataModel.Write(userData);

                // Now notify the welcome screen and have it be visible.
                Messenger.Default.Send(data);
            }
            // Re-enabled on both the failure and the success path.
            IsAvailable = true;
        }

        /// <summary>
        /// Shows the logout message if there is one, then Init reloads stored data and makes the
        /// log-on view visible again.
        /// </summary>
        private void OnLogout(LogoutData data)
        {
            if (!String.IsNullOrEmpty(data.Message))
            {
                System.Windows.MessageBox.Show(data.Message);
            }

            Init();
        }

        #endregion Private Methods
    }
}

#pragma warning restore 1591

/*
 * Runs a sign-in screen. It takes a username and password typed into the view, or a fingerprint
 * match that unlocks a stored credential pair, and checks them locally. It then calls the "Login"
 * REST service and, on success, replaces itself with the second-factor page. Both entry points end
 * in the same internal handler. That handler sets IsBusy and IsFingerprintVisible around each
 * attempt. Failures reach the view as MessagingCenter messages carrying a message key, not as
 * exceptions.
 */
using ASM.Weltevio.OutService.Contracts.Portal.Common.DataContracts.Responses;
using ASM.Weltevio.OutService.Contracts.Portal.Common.Data.Request;
using ASM.Weltevio.OutService.Contracts.Portal.Common.Data.Response;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Resource;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Authentication
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    internal class LoginPageViewModel : NavigationPageViewModelBase
    {
        /// <summary>
        /// Holds the outcome of the availability check so each login attempt can restore
        /// fingerprint visibility afterwards; stays false if the check throws or has not finished
        /// yet.
        /// </summary>
        private bool _isFingerprintAvailable;
        #region Attributes
        // Private Attribs
        private bool _isBusy;
        private string _username;
        private string _password;
        private bool _isFingerprintVisible;
        #endregion

        #region Commands
        // Commands
        public ICommand LoginCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ForgetPassCommand { get; }
        public ICommand FingerPrintCommand { get; }
        #endregion

        #region Public Constructors
        public LoginPageViewModel(INavigation navigation) : base(navigation)
        {
            LoginCommand = new Command(LoginCommandHandler);
            CancelCommand = new Command(CancelCommandHandler);

            // Both fields are cleared before the page is pushed; the push is not awaited, so the
            // command returns at once.
            ForgetPassCommand = new Command(() =>
            {
                Username = null;
                Password = null;
                PushAsync(new ForgetPassPage()).ConfigureAwait(false);
            });

            // Only a successful biometric match goes on; a cancel, fallback or failure leaves the
            // screen unchanged.
            FingerPrintCommand = new Command(async () =>
            {
                var authResult = await CrossFingerprint.Current.AuthenticateAsync(
                    new AuthenticationRequestConfiguration(ErrorMessageResource.TouchFingerprintSensor)
                    {
                        UseDialog = true,
                        CancelTitle = FieldsResource.Cancel,
                        FallbackTitle = FieldsResource.Fallback
                    });

                if (authResult.Authenticated)
                {
                    // Null here means no stored token, an unreadable store, or a token without a
                    // colon.
                    var userNamePassword = await GetOauthToken();
                    if (userNamePassword != null)
                    {
                        internalLoginCommandHandler(userNamePassword.Item1, userNamePassword.Item2);
                    }
                }
            });
            // Async void, so the constructor carries on before availability is known and the
            // fingerprint button stays hidden until the check completes.
            InitFingerprintAvailability();

            CheckConnectivity();
        }

        private async Task<Tuple<string, string>> GetOauthToken()
        {
            string oauthToken = null;
            try
            {
                // Any exception from secure storage is swallowed and treated like a missing token,
                // which sends "NoOauthToken".
                oauthToken = await SecureStorage.GetAsync("oauth_token");
            }
            catch (Exception)
            {
            }

            if (oauthToken == null)
            {
                MessagingCenter.Send(this, "NoOauthToken");
                return null;
            }
            else
            {
                // The first segment is the username, and the rest is the password, colons kept.
                // For example, "user1:ab:cd" gives ("user1", "ab:cd").
                var segments = oauthToken.Split(new[] { ':' }, 2);
                // A token with no colon splits into one segment and falls through to the final
                // null without sending any message.
                if (segments != null && segments.Count() >= 2)
                {
                    var passwordSegments = segments.ToArray();
                    passwordSegments[0] = string.Empty;
                    // Blanking the first element and joining with no separator leaves only the
                    // second segment, e.g. ["user1", "ab:cd"] joins to "" + "ab:cd" = "ab:cd".
                    return new Tuple<string, string>(segments[0], string.Join(string.Empty, passwordSegments));
                }
            }

            return null;
        }

        private async void InitFingerprintAvailability()
        {
            try
            {
                // If the check throws, both the flag and the visibility keep their current values,
                // so the fingerprint button stays hidden.
                _isFingerprintAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
                IsFingerprintVisible = _isFingerprintAvailable;
            }
            catch
            {
            }
        }


        #endregion

        #region Public Properties
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        public bool IsFingerprintVisible
        {
            get => _isFingerprintVisible;
            set
            {
                _isFingerprintVisible = value;
                OnPropertyChanged(nameof(IsFingerprintVisible));
            }
        }


        #endregion

        #region Handlers
        /// <summary>
        /// Uses the bound fields; the fingerprint path passes its pair directly, so stored
        /// credentials never appear in Username or Password.
        /// </summary>
        public void LoginCommandHandler() => internalLoginCommandHandler(Username, Password);
        /// <summary>
        /// The fingerprint button is hidden while a request is in flight and shown again afterwards
        /// only if the device supports it.
        /// </summary>
        private async void internalLoginCommandHandler(string username, string password)
        {
            IsBusy = true;
            IsFingerprintVisible = false;
            var result = await Login(username, password);
            if (result.Item1)
            {
                // The second-factor page is inserted under the current top page, which is then
                // popped, so back navigation from the new page does not return here.
                Navigation.InsertPageBefore(new SecondFactorPage(), Navigation.NavigationStack.Last());
                await Navigation.PopAsync();
            }
            else
            {
                MessagingCenter.Send(this, "LoginError", result.Item2);
            }
            IsBusy = false;
            IsFingerprintVisible = _isFingerprintAvailable;

        }
        /// <summary>
        /// Cancel just pops the current page without clearing the entered fields.
        /// </summary>
        public async void CancelCommandHandler() => await Navigation.PopAsync();

        /// <summary>
        /// Returns a success flag and a message key; when local validation fails, no network call
        /// is made and the password is kept.
        /// </summary>
        private async Task<Tuple<bool, string>> Login(string username, string password)
        {
            var validateResult = ValidateClientSide(username, password);
            if (!validateResult.Item1)
            {
                return new Tuple<bool, string>(false, validateResult.Item2);
            }

            LoginResponse result = null;

            try
            {
                result = await CallRestService_WithoutAuthenticationHeader<LoginRequest, LoginResponse>(
                      "Login",
                      new LoginRequest
                      {
                          UserName = username,
                          Password = password,
                          SendSecondFactor = true
                      });
            }
            catch (Exception ex)
            {
                // Service exceptions are reported to App Center and mapped to the key
                // "UknownError", the resource property name produced by nameof.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Password = null;
                return new Tuple<bool, string>(false, nameof(ErrorMessageResource.UknownError));
            }

            if (result != null)
            {
                if (!result.IsError)
                {
                    // Credentials and the response are stored only on a successful, error-free
                    // response.
                    Global.SetCredential(username, password, result);
                    return new Tuple<bool, string>(true, string.Empty);
                }
                else
                {
                    string error;
                    // Codes "2", "3" and "4" give "Login2", "Login3" and "Login4"; "-1" shares
                    // "Login2"; any other code, null included, gives "Login".
                    switch (result.ErrorCode)
                    {
                        case "2":
                        case "3":
                        case "4":
                            error = $"Login{result.ErrorCode}";
                            break;
                        case "-1":
                            error = "Login2";
                            break;
                        default:
                            error = "Login";
                            break;
                    }
                    Password = null;
                    return new Tuple<bool, string>(false, error);
                }
            }

            // A null response clears the password and reports the plain sign-in failure.
            Password = null;
            return new Tuple<bool, string>(false, "Login");
        }
        /// <summary>
        /// Checks run in order and the first failure wins. A 5-character username such as "abcde"
        /// fails with "InvalidUsername" while "abcdef" passes. Beyond being non-empty, the
        /// password's length is not checked.
        /// </summary>
        private Tuple<bool, string> ValidateClientSide(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                return new Tuple<bool, string>(false, "UsernameIsNullOrEmpty");
            }
            else if (string.IsNullOrEmpty(password))
            {
                return new Tuple<bool, string>(false, "PasswordIsNullOrEmpty");
            }
            else if (username.Length <= 5)
            {
                return new Tuple<bool, string>(false, "InvalidUsername");
            }

            return new Tuple<bool, string>(true, string.Empty);
        }
        #endregion
    }
}

/*
 * View model for a change-password page: it checks the three password fields locally, then sends a
 * change request to a REST service. On success it stores the new credential and pops the page.
 * Errors are sent as "ChangePasswordError" messages through MessagingCenter rather than through a
 * bound property. IsBusy is set while the request runs and cleared on each failure path. Cancel
 * either pops the page or, when the change is forced, clears stored credentials and returns to the
 * root page.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using CYRETIX.Weltevio.Contracts.Common;
using CYRETIX.Weltevio.Contracts.Common.UserManagement;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Resource;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Authentication
{
    /// <summary>
    /// Keeps all members from being stripped by the Xamarin linker, since bindings reach the
    /// properties and commands only at runtime.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    internal class ChangePasswordViewModel : NavigationPageViewModelBase
    {
        #region Constructors

        public ChangePasswordViewModel(INavigation navigation, bool forceChangePassword) : base(navigation)
        {
            SubmitCommand = new Command(Submit);
            CancelCommand = new Command(Cancel);
            _forceChangePassword = forceChangePassword;
            // Needs at least one digit and one ASCII letter, with 6 to 20 characters in total of
            // any kind: "abc123" matches, "abcdef" fails for lack of a digit, and a 21-character
            // string fails on length.
            _passwordRegex = new Regex(@"^(?=.*\d)(?=.*[a-zA-Z]).{6,20}$");
        }

        #endregion

        #region Fields

        private Regex _passwordRegex;
        private bool _isBusy;
        private string _oldPassword;
        private string _newPassword;
        private string _newPasswordConfirm;
        private string _infoMessage;

        #endregion

        #region Commands

        public ICommand SubmitCommand { get; }
        public ICommand CancelCommand { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Chooses what Cancel does: false just closes the page, true signs the user out.
        /// </summary>
        private bool _forceChangePassword { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string OldPassword
        {
            get => _oldPassword;
            set
            {
                _oldPassword = value;
                OnPropertyChanged(nameof(OldPassword));
            }
        }

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                _newPassword = value;
                OnPropertyChanged(nameof(NewPassword));
            }
        }

        public string NewPasswordConfirm
        {
            get => _newPasswordConfirm;
            set
            {
                _newPasswordConfirm = value;
                OnPropertyChanged(nameof(NewPasswordConfirm));
            }
        }

        #endregion

        #region Functions

        public async void Submit()
        {
            // The checks run in order and only the first failure is reported, so an empty old
            // password is the only message shown even when the new password is empty too.
            if (string.IsNullOrEmpty(OldPassword))
                MessagingCenter.Send(this, "ChangePasswordError", ErrorMessageResource.EnterCurrentPassword);
            else if (string.IsNullOrEmpty(NewPassword))
                MessagingCenter.Send(this, "ChangePasswordError", ErrorMessageResource.EnterNewPassword);
            else if (!_passwordRegex.IsMatch(NewPassword))
                MessagingCenter.Send(this, "ChangePasswordError", ErrorMessageResource.PasswordComplexity);
            else if (NewPassword != NewPasswordConfirm)
                MessagingCenter.Send(this, "ChangePasswordError", ErrorMessageResource.InvalidConfirmPassword);
            else if (NewPassword == OldPassword)
                MessagingCenter.Send(this, "ChangePasswordError", ErrorMessageResource.CanNotBeCurrentPassword);
            else
            {
                IsBusy = true;
                AppUserResponseBase response;
                try
                {
                    // Sends the stored username together with all three fields, so the service can
                    // repeat the same checks.
                    response = await CallRestService<ChangePasswordRequest, AppUserResponseBase>(
                        "ChangePassword", new ChangePasswordRequest
                        {
                            Username = Global.Username,
                            NewPassword = NewPassword,
                            NewPasswordConfirmation = NewPasswordConfirm,
                            OldPassword = OldPassword
                        }, DateFormatHandling.MicrosoftDateFormat);
                }
                catch (Exception e)
                {
                    // Any exception is logged to App Center and shown as a generic error, and
                    // IsBusy is reset so the user can submit again.
                    Crashes.TrackError(e);
                    MessagingCenter.Send(this, "ChangePasswordError", ErrorMessageResource.UknownError);
                    IsBusy = false;
                    return;
                }

                // A null response is handled the same way as one flagged IsError.
                if (!(response is null) && !response.IsError)
                {
                    // Only the password is replaced in the stored credential, so later logins use
                    // the new password.
                    Global.SetCredential(Global.Username, NewPassword, Global.LoginResponse);
                    // IsBusy is left set here because the page is being closed.
                    await Navigation.PopAsync();
                }
                else
                {
                    MessagingCenter.Send(this, "ChangePasswordError", ErrorMessageResource.Login2);
                    IsBusy = false;
                }
            }
        }

        public async void Cancel()
        {
            if (!_forceChangePassword)
                await Navigation.PopAsync();
            else
            {
                // Credentials are cleared before the navigation, so the root page starts without
                // the old login.
                await Global.ClearCredential();
                await Navigation.PopToRootAsync().ConfigureAwait(false);
            }
        }

        #endregion
    }
}

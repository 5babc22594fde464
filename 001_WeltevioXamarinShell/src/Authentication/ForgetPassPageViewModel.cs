/*
 * Drives a two-step password recovery screen. The first Submit sends the username to the
 * GetSecurityQuestion service. On success it stores the returned user id and question and swaps
 * the visible input from username to answer. The second Submit sends that id and the answer to
 * AnswerSecurityQuestion; on success it sets a completion flag and relabels the button, so the
 * next Submit only pops the page. The visibility flags, the stored id and question, and the
 * completion flag are the state carried between calls.
 */
using ASM.Weltevio.OutService.Contracts.Portal.Common.Data.Request;
using ASM.Weltevio.OutService.Contracts.Portal.Common.Data.Response;
using Microsoft.AppCenter.Crashes;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Helper;
using Weltevio.Xamarin.Base.Common.Resource;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Authentication
{
    /// <summary>
    /// Keeps all members of this class from being stripped by the Android linker.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    class ForgetPassPageViewModel : NavigationPageViewModelBase
    {
        /// <summary>
        /// Set from the question response and sent back with the answer; Submit leaves the username
        /// step only after this assignment.
        /// </summary>
        int? _appUserId;
        /// <summary>
        /// Once true, Submit skips every check and service call and just navigates back.
        /// </summary>
        private bool _isCompleted;

        /// <summary>
        /// Starts true so the first Submit takes the username branch; Submit picks its step from
        /// this flag, not from IsSecurityQuestionVisible.
        /// </summary>
        private bool _isUsernameVisible = true;
        public bool IsUsernameVisible
        {
            get => _isUsernameVisible;
            set { _isUsernameVisible = value; OnPropertyChanged("IsUsernameVisible"); }
        }

        private bool _isSecurityQuestionVisible;
        public bool IsSecurityQuestionVisible
        {
            get => _isSecurityQuestionVisible;
            set { _isSecurityQuestionVisible = value; OnPropertyChanged("IsSecurityQuestionVisible"); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set { _isBusy = value; OnPropertyChanged("IsBusy"); }
        }

        private string _submitText = FieldsResource.Submit;
        public string SubmitText
        {
            get => _submitText;
            set { _submitText = value; OnPropertyChanged("SubmitText"); }
        }


        string _username;
        public string Username
        {
            get => _username;
            set { _username = value; OnPropertyChanged("Username"); }
        }

        /// <summary>
        /// Kept only so the answer-step error messages can repeat the question text.
        /// </summary>
        string _securityQuestion;

        string _securityAnswer;
        public string SecurityAnswer
        {
            get => _securityAnswer;
            set { _securityAnswer = value; OnPropertyChanged("SecurityAnswer"); }
        }

        private string _infoMessage;
        public string InfoMessage
        {
            get => _infoMessage;
            set { _infoMessage = value; OnPropertyChanged("InfoMessage"); }
        }

        public ICommand SubmitCommand { get; }
        public ICommand CancelCommand { get; }

        public ForgetPassPageViewModel(INavigation navigation) : base(navigation)
        {
            SubmitCommand = new Command(Submit);
            CancelCommand = new Command(Cancel);
        }

        public async void Submit()
        {
            if (_isCompleted)
            {
                await Navigation.PopAsync();
                return;
            }
            // Set before any check, so each early return below must clear it again.
            IsBusy = true;
            try
            {
                if (IsUsernameVisible)
                {
                    // Usernames of five characters or fewer are rejected locally without calling
                    // the service, e.g. "abcde" fails but "abcdef" passes.
                    if (string.IsNullOrEmpty(Username) || Username.Length <= 5)
                    {
                        InfoMessage = ErrorMessageResource.InvalidUsername;
                        IsBusy = false;
                        return;
                    }
                    // Clears any earlier error before the request is sent.
                    InfoMessage = string.Empty;
                    GetSecurityQuestionResponse response = await CallRestService_WithoutAuthenticationHeader<GetSecurityQuestionRequest, GetSecurityQuestionResponse>(
                        "GetSecurityQuestion",
                        new GetSecurityQuestionRequest() { Username = Username });
                    if (response != null)
                    {
                        if (!response.IsError)
                        {
                            // The question reaches the user by being formatted into the info
                            // message; the id and question are saved for the next Submit.
                            InfoMessage = string.Format(ErrorMessageResource.SecurityQuestion, response.SecurityQuestion);
                            _appUserId = response.AppUserId;
                            _securityQuestion = response.SecurityQuestion;

                            // Hiding the username input switches the branch the next Submit takes.
                            IsUsernameVisible = false;
                            IsSecurityQuestionVisible = true;
                        }
                        else
                        {
                            InfoMessage = ErrorMessageResource.InvalidUsername;
                        }
                    }
                    else
                    {
                        // A null response keeps the username step shown so the user can try again.
                        InfoMessage = ErrorMessageResource.Login;
                        IsUsernameVisible = true;
                        IsSecurityQuestionVisible = false;

                    }
                }
                else
                {
                    // The answer must be exactly 11 characters, so a 10 or 12 character answer is
                    // rejected before any service call, with the stored question repeated in the
                    // message.
                    if (string.IsNullOrEmpty(SecurityAnswer) || SecurityAnswer.Length != 11)
                    {
                        InfoMessage = string.Format(ErrorMessageResource.InvalidMobilePhoneNumber, _securityQuestion);
                        IsBusy = false;
                        return;
                    }

                    AnswerSecurityQuestionResponse response = await CallRestService_WithoutAuthenticationHeader<AnswerSecurityQuestionRequest, AnswerSecurityQuestionResponse>(
                        "AnswerSecurityQuestion",
                         new AnswerSecurityQuestionRequest()
                         {
                             AppUserId = _appUserId.Value,
                             SecurityAnswer = SecurityAnswer
                         });
                    // A null response is reported with the login message, as on the username step.
                    if (response == null)
                    {
                        InfoMessage = ErrorMessageResource.Login;
                    }
                    else if (!response.IsError)
                    {
                        InfoMessage = ErrorMessageResource.PasswordRecoverySuccess;
                        // With this set, the next Submit becomes a plain back navigation, and the
                        // button text changes to match.
                        _isCompleted = true;
                        IsSecurityQuestionVisible = false;
                        SubmitText = ErrorMessageResource.ReturnToLoginPage;
                    }
                    else
                    {
                        InfoMessage = string.Format(ErrorMessageResource.InvalidMobilePhoneNumber, _securityQuestion);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from either step is reported to App Center and shown as a generic
                // error. IsBusy is reset here because the return skips the reset at the end.
                Crashes.TrackError(ex);
                InfoMessage = ErrorMessageResource.UknownError;
                IsBusy = false;
                return;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Pops the page at any step of the flow, with no service call.
        /// </summary>
        public async void Cancel()
        {
            await Navigation.PopAsync();
        }
    }

}

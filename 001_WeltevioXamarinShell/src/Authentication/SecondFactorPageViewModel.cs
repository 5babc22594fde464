/*
 * Completes a two-step login by sending a second-factor code to the "SecondLogin" REST operation,
 * using the first login already held in Global.LoginResponse. The code comes from the bound
 * SecondFactor property or from an "OtpReceived" MessagingCenter message. On success it stores
 * credentials, initialises person info and leaves the page, with a password-change page put in its
 * place when one is forced. On failure it reports the outcome through MessagingCenter messages
 * that the page can show. IsBusy is true for the duration of the REST call.
 */
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Weltevio.Xamarin.Base.Common;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Authentication
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SecondFactorPageViewModel : NavigationPageViewModelBase
    {
        private string _secondFactor;
        private bool _isBusy;

        /// <summary>
        /// Passing false for bSubscribeToOtpReceiving means no "OtpReceived" message reaches this
        /// instance, so codes can only be submitted through SubmitCommand or Submit.
        /// </summary>
        public SecondFactorPageViewModel(INavigation navigation, bool bSubscribeToOtpReceiving = true)
            : base(navigation)
        {
            SubmitCommand = new Command(Submit);
            CancelCommand = new Command(Cancel);

            if (bSubscribeToOtpReceiving)
            {
                SubscribeToOtpReceiving();
            }
        }

        private void SubscribeToOtpReceiving()
        {
            // Every "OtpReceived" sent as SecondFactorPageViewModel reaches every view model that
            // subscribed; only the one of the second-factor page in front takes the code.
            MessagingCenter.Subscribe<SecondFactorPageViewModel, string>(this, "OtpReceived", (sender, code) =>
            {
                // Reads the top page of the main page's navigation stack; if the stack is empty,
                // LastOrDefault yields null, the check fails and the code is ignored.
                if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault()?.BindingContext != this)
                    return;
                try
                {
                    // The code is assigned before Submit because Submit sends SecondFactor as the
                    // request parameter.
                    SecondFactor = code;
                    Submit();
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }

        public string SecondFactor
        {
            get => _secondFactor;
            set
            {
                _secondFactor = value;
                OnPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public ICommand SubmitCommand { get; }
        public ICommand CancelCommand { get; }

        public async void Submit()
        {
            // Without a first login there is nothing to complete: the login page comes back instead.
            if (Global.LoginResponse == null)
            {
                await PushAsync(new LoginPage());
                return;
            }

            IsBusy = true;

            LoginResponse secondLoginResponse = null;

            try
            {
                // A null result skips both branches below, so the page stays and only SecondFactor
                // is reset.
                secondLoginResponse = await CallRestService<LoginResponse>(
                    operationName: "SecondLogin",
                    parameters: SecondFactor);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                // Any exception clears saved credentials and is shown as "UnknownError"; IsBusy
                // is reset here because this path returns before the reset below.
                IsBusy = false;
                await Global.ClearCredential();
                MessagingCenter.Send(this, "UnknownError");
                return;
            }

            IsBusy = false;

            if (secondLoginResponse != null)
            {
                if (!secondLoginResponse.IsError)
                {
                    // Credentials are set from the second response before person info is
                    // initialised and before any navigation.
                    Global.SetCredential(secondLoginResponse);

                    ShellService.DesktopManager.InitPersonInfo();

                    if (Global.ForceChangePassword)
                    {
                        // Inserting beneath the top page and then popping replaces this page in
                        // one step, for example [A, SecondFactorPage] becomes [A,
                        // ChangePasswordPage, SecondFactorPage] and then [A, ChangePasswordPage].
                        Navigation.InsertPageBefore(
                            page: new ChangePasswordPage(true),
                            before: Navigation.NavigationStack.Last());

                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    // Error "9" keeps the saved credentials so another code can be tried; "10",
                    // "11" and every other code clear them first.
                    switch (secondLoginResponse.ErrorCode)
                    {
                        case "9":
                            MessagingCenter.Send(this, "InvalidSecondFactor");
                            break;
                        case "10":
                            await Global.ClearCredential();
                            MessagingCenter.Send(this, "SecondLoginTryLimitExceeded");
                            break;
                        case "11":
                            await Global.ClearCredential();
                            MessagingCenter.Send(this, "SecondLoginTimedOut");
                            break;
                        default:
                            await Global.ClearCredential();
                            MessagingCenter.Send(this, "UnknownError");
                            break;
                    }
                }
            }

            // Runs after any reply, including a null one; the no-login and exception paths return
            // earlier and keep the entered code.
            SecondFactor = null;
        }

        public async void Cancel()
        {
            // Credentials are cleared before the page is popped.
            await Global.ClearCredential();

            await Navigation.PopAsync();
        }
    }
}

/*
 * Code-behind for a second-factor entry page. It keeps two eleven-row layouts for MainGrid and
 * changes the grid rows when EntrySecondFactor gains or loses focus, so the layout changes while
 * the soft keyboard is shown. It also turns view-model messages received through MessagingCenter
 * into error popups. OnAppearing subscribes to those messages and hooks the focus events, and
 * OnDisappearing removes both, so the handlers are active only while the page is shown. Fatal
 * errors show an alert and then put a LoginPage in this page's place on the navigation stack.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Weltevio.Xamarin.Base.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecondFactorPage
    {
        /// <summary>
        /// Resting layout of eleven rows: 40, three 10-unit spacers, 40, 5, four 13-unit rows, 5. A
        /// GridLength built from a bare number is Absolute, so row 0 is also a fixed 40 and the
        /// total is 172 units.
        /// </summary>
        private readonly RowDefinitionCollection _defaultRowDefinitionCollection;
        /// <summary>
        /// Same eleven-row count as the default, so grid children keep their row indices when the
        /// collections are swapped. Rows 1–3 and 8–10 collapse to 0 and rows 5–7 size to their
        /// content.
        /// </summary>
        private readonly RowDefinitionCollection _softInputRowDefinitionCollection;
        /// <summary>
        /// Acts as both the binding context and the sender key for MessagingCenter, so subscribe
        /// and unsubscribe must use this same instance.
        /// </summary>
        private SecondFactorPageViewModel _vm;

        public SecondFactorPage()
        {
            _defaultRowDefinitionCollection = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(40) },
                new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
            };

            _softInputRowDefinitionCollection = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(40) },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Absolute) },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(0) },
            };

            // MainGrid only exists after InitializeComponent, so ResetLayout cannot run before it.
            InitializeComponent();
            // firstLoad forces the collection assignment on every platform. The iOS branch writes
            // rows by index 0–10 and needs those eleven rows to already exist.
            ResetLayout(true);

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            // Assigned here, before any OnAppearing call, because the subscriptions use _vm as
            // their subscriber.
            BindingContext = _vm = new SecondFactorPageViewModel(Navigation, true);
        }

        /// <summary>
        /// Async void because it is fired from MessagingCenter callbacks. Only the navigation is
        /// inside the try, so a failure while showing the popup is not caught here. The titles and
        /// messages are resource keys resolved for the current culture.
        /// </summary>
        private async void AlertAndExit(string alertTitle, string alert)
        {
            await Base.Common.Helper.DisplayAlertHelper.DisplaySfPopupAlert(Base.Common.Resource.ErrorMessageResource.ResourceManager.GetString(alertTitle, new GlobalCulture().CurrentCulture),
                                                                               Base.Common.Resource.ErrorMessageResource.ResourceManager.GetString(alert, new GlobalCulture().CurrentCulture),
                                                                               Base.Common.Resource.ErrorMessageResource.OK,
                                                                               Base.Common.Helper.DisplayAlertHelper.PopupIcon.Error);
            try
            {
                // enforce full login process (not only second factor)
                Navigation.InsertPageBefore(new LoginPage(), Navigation.NavigationStack.Last());
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Navigation failures are reported to App Center and not rethrown.
                Crashes.TrackError(ex);
            }
        }

        private void ResetLayout(bool firstLoad = false)
        {
            // Android and the first load replace the whole collection. Later iOS calls edit the
            // existing rows in place instead.
            if (Device.RuntimePlatform == Device.Android || firstLoad)
            {
                MainGrid.RowDefinitions = _defaultRowDefinitionCollection;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                // These heights mirror _defaultRowDefinitionCollection. On iOS the grid keeps that
                // collection after the first load, so these lines undo the edits made in
                // InputFocused and must be kept in step with the default values.
                MainGrid.RowDefinitions[0].Height = new GridLength(40);
                MainGrid.RowDefinitions[1].Height = new GridLength(10, GridUnitType.Absolute);
                MainGrid.RowDefinitions[2].Height = new GridLength(10, GridUnitType.Absolute);
                MainGrid.RowDefinitions[3].Height = new GridLength(10, GridUnitType.Absolute);
                MainGrid.RowDefinitions[4].Height = new GridLength(40, GridUnitType.Absolute);
                MainGrid.RowDefinitions[5].Height = new GridLength(5, GridUnitType.Absolute);
                MainGrid.RowDefinitions[6].Height = new GridLength(13, GridUnitType.Absolute);
                MainGrid.RowDefinitions[7].Height = new GridLength(13, GridUnitType.Absolute);
                MainGrid.RowDefinitions[8].Height = new GridLength(13, GridUnitType.Absolute);
                MainGrid.RowDefinitions[9].Height = new GridLength(13, GridUnitType.Absolute);
                MainGrid.RowDefinitions[10].Height = new GridLength(5, GridUnitType.Absolute);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the navigation stack is not
            // popped.
            Global.CloseApp(this);

            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unsubscription in OnDisappearing, so appearing again does not stack
            // duplicate handlers.
            MessagingCenterSubscription();

            // The event handlers are attached here and detached in OnDisappearing for the same
            // reason.
            EntrySecondFactor.Focused += InputFocused;
            EntrySecondFactor.Unfocused += InputUnfocused;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenterUnsubscription();

            EntrySecondFactor.Focused -= InputFocused;
            EntrySecondFactor.Unfocused -= InputUnfocused;
        }

        private void MessagingCenterSubscription()
        {
            // Only messages sent by SecondFactorPageViewModel are received. The first three
            // messages end the second-factor step through AlertAndExit.
            MessagingCenter.Subscribe<SecondFactorPageViewModel>(_vm, "UnknownError", model =>
            {
                AlertAndExit("UknownErrorAlertTitle", "UknownError");
            });

            MessagingCenter.Subscribe<SecondFactorPageViewModel>(_vm, "SecondLoginTryLimitExceeded", model =>
            {
                AlertAndExit("Error", "SecondLoginTryLimitExceeded");
            });

            MessagingCenter.Subscribe<SecondFactorPageViewModel>(_vm, "SecondLoginTimedOut", model =>
            {
                AlertAndExit("Error", "SecondLoginTimedOut");
            });

            // An invalid code only shows a popup and leaves the user on the page to retry. The
            // popup task is not awaited.
            MessagingCenter.Subscribe<SecondFactorPageViewModel>(_vm, "InvalidSecondFactor", async model =>
            {
                Base.Common.Helper.DisplayAlertHelper.DisplaySfPopupAlert(Base.Common.Resource.ErrorMessageResource.Error,
                                                                          Base.Common.Resource.ErrorMessageResource.InvalidSecondFactor,
                                                                          Base.Common.Resource.ErrorMessageResource.OK,
                                                                          Base.Common.Helper.DisplayAlertHelper.PopupIcon.Error);
            });
        }

        private void MessagingCenterUnsubscription()
        {
            // Unsubscribes each message name registered in MessagingCenterSubscription, using the
            // same _vm key.
            MessagingCenter.Unsubscribe<SecondFactorPageViewModel>(_vm, "UnknownError");
            MessagingCenter.Unsubscribe<SecondFactorPageViewModel>(_vm, "SecondLoginTryLimitExceeded");
            MessagingCenter.Unsubscribe<SecondFactorPageViewModel>(_vm, "SecondLoginTimedOut");
            MessagingCenter.Unsubscribe<SecondFactorPageViewModel>(_vm, "InvalidSecondFactor");
        }

        private void InputFocused(object sender, EventArgs args)
        {
            // Android swaps in the prepared soft-input collection. iOS rewrites the heights of the
            // current rows: row 4 becomes 140, rows 5–7 become 50 each, and the spacers become 0.
            if (Device.RuntimePlatform == Device.Android)
            {
                MainGrid.RowDefinitions = _softInputRowDefinitionCollection;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                MainGrid.RowDefinitions[0].Height = new GridLength(30);
                MainGrid.RowDefinitions[1].Height = new GridLength(0);
                MainGrid.RowDefinitions[2].Height = new GridLength(0);
                MainGrid.RowDefinitions[3].Height = new GridLength(0);
                MainGrid.RowDefinitions[4].Height = new GridLength(140);
                MainGrid.RowDefinitions[5].Height = new GridLength(50);
                MainGrid.RowDefinitions[6].Height = new GridLength(50);
                MainGrid.RowDefinitions[7].Height = new GridLength(50);
                MainGrid.RowDefinitions[8].Height = new GridLength(0);
                MainGrid.RowDefinitions[9].Height = new GridLength(0);
                MainGrid.RowDefinitions[10].Height = new GridLength(0);
            }
        }

        private void InputUnfocused(object sender, EventArgs args)
        {
            // Restores the resting layout. On Android this reassigns the default collection, and
            // on iOS it resets the heights in place.
            ResetLayout();
        }
    }
}

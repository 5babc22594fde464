/*
 * Code-behind for a login page that creates its view model, binds to it, and adjusts the main
 * grid's row layout while the username or password entry has focus. On Android, focus swaps in a
 * second ten-row collection and losing focus swaps the default one back. On iOS, the existing row
 * heights are edited in place and the app-name label is hidden, then shown again. While the page
 * is visible it listens for the view model's error messages and shows popups for them. An SMS
 * permission request is made on the first appearance of each page instance.
 */
using System;
using System.Globalization;
using Plugin.Permissions.Abstractions;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Helper;
using Weltevio.Xamarin.Base.Common.Resource;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginPageViewModel _vm;

        private CultureInfo currentCulture;

        /// <summary>
        /// Ten rows, matching indices 0 to 9 that the iOS branches edit. The star values share the
        /// space left over after the 55-unit absolute row.
        /// </summary>
        private readonly RowDefinitionCollection _defaultRowDefinitionCollection = new RowDefinitionCollection
        {
            new RowDefinition {Height = new GridLength(20, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(8, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(40, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(13, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(13, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(13, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(55, GridUnitType.Absolute)},
            new RowDefinition {Height = new GridLength(8, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(5, GridUnitType.Star)},
            new RowDefinition {Height = new GridLength(3, GridUnitType.Star)}
        };

        /// <summary>
        /// Used on Android while an entry has focus. Rows 0, 1, 8 and 9 collapse to zero, and rows
        /// 3, 4, 5 and 7 size to their content, so the remaining rows fit above the keyboard.
        /// </summary>
        private readonly RowDefinitionCollection _softInputRowDefinitionCollection = new RowDefinitionCollection
        {
            new RowDefinition {Height = new GridLength(0, GridUnitType.Absolute)},
            new RowDefinition {Height = new GridLength(0, GridUnitType.Absolute)},
            new RowDefinition {Height = new GridLength(13, GridUnitType.Star)},
            new RowDefinition {Height = GridLength.Auto},
            new RowDefinition {Height = GridLength.Auto},
            new RowDefinition {Height = GridLength.Auto},
            new RowDefinition {Height = new GridLength(55, GridUnitType.Absolute)},
            new RowDefinition {Height = GridLength.Auto},
            new RowDefinition {Height = new GridLength(0, GridUnitType.Absolute)},
            new RowDefinition {Height = new GridLength(0, GridUnitType.Absolute)}
        };

        /// <summary>
        /// Set before the request is made, so later appearances of this page instance never request
        /// the permission again.
        /// </summary>
        private bool _permissionRequestSent;

        public LoginPage()
        {
            InitializeComponent();

            // Passing true takes the first branch on every platform, so the grid always starts
            // with the default collection. On iOS, the rows edited later are therefore this
            // field's own RowDefinition objects.
            ResetLayout(true);
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            _vm = new LoginPageViewModel(Navigation);
            BindingContext = _vm;

            currentCulture = new GlobalCulture().CurrentCulture;
        }

        private void ResetLayout(bool firstLoad = false)
        {
            if (Device.RuntimePlatform == Device.Android || firstLoad)
            {
                MainGrid.RowDefinitions = _defaultRowDefinitionCollection;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                AppNameLbl.IsVisible = true;
                // Restores the iOS heights changed in InputFocused. Here row 6 becomes 13 star,
                // while the default collection gives it 55 absolute units.
                MainGrid.RowDefinitions[0].Height = new GridLength(20, GridUnitType.Star);
                MainGrid.RowDefinitions[1].Height = new GridLength(8, GridUnitType.Star);
                MainGrid.RowDefinitions[2].Height = new GridLength(40, GridUnitType.Star);
                MainGrid.RowDefinitions[3].Height = new GridLength(13, GridUnitType.Star);
                MainGrid.RowDefinitions[4].Height = new GridLength(13, GridUnitType.Star);
                MainGrid.RowDefinitions[5].Height = new GridLength(13, GridUnitType.Star);
                MainGrid.RowDefinitions[6].Height = new GridLength(13, GridUnitType.Star);
                MainGrid.RowDefinitions[7].Height = new GridLength(8, GridUnitType.Star);
                MainGrid.RowDefinitions[8].Height = new GridLength(5, GridUnitType.Star);
                MainGrid.RowDefinitions[9].Height = new GridLength(3, GridUnitType.Star);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the default back navigation does
            // not also run.
            Global.CloseApp(this);
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps exactly one subscription
            // and one handler per entry event while the page is shown. Without the pairing, each
            // reappearance would add duplicate handlers and duplicate popups.
            MessagingCenterSubscription();
            EntryUsername.Focused += InputFocused;
            EntryPassword.Focused += InputFocused;
            EntryUsername.Unfocused += InputUnfocused;
            EntryPassword.Unfocused += InputUnfocused;

            if (!_permissionRequestSent)
            {
                _permissionRequestSent = true;
                GrantPermissionHelper.GrantPermission(this,
                    ErrorMessageResource.SmsPermissionGrantTitle,
                    ErrorMessageResource.SmsPermissionGrant,
                    Permission.Sms);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenterUnsubscription();
            EntryUsername.Focused -= InputFocused;
            EntryPassword.Focused -= InputFocused;
            EntryUsername.Unfocused -= InputUnfocused;
            EntryPassword.Unfocused -= InputUnfocused;
        }

        private void MessagingCenterSubscription()
        {
            // The message argument is a resource key that is looked up in the page's culture.
            // ResourceManager.GetString returns null for a key it does not have.
            MessagingCenter.Subscribe<LoginPageViewModel, string>(_vm, "LoginError", (sender, args) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Error,
                    ErrorMessageResource.ResourceManager.GetString(args, currentCulture),
                    ErrorMessageResource.OK);
            });

            MessagingCenter.Subscribe<LoginPageViewModel>(_vm, "NoOauthToken", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Error,
                    ErrorMessageResource.NoOauthToken,
                    ErrorMessageResource.OK);
            });
        }
        private void MessagingCenterUnsubscription()
        {
            // The subscriber and the message names must match the Subscribe calls above, or the
            // handlers stay registered.
            MessagingCenter.Unsubscribe<LoginPageViewModel, string>(_vm, "LoginError");
            MessagingCenter.Unsubscribe<LoginPageViewModel>(_vm, "NoOauthToken");
        }

        private void InputFocused(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                MainGrid.RowDefinitions = _softInputRowDefinitionCollection;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                AppNameLbl.IsVisible = false;
                // Integer values convert implicitly to absolute GridLengths. For example, 140 sets
                // row 2 to a fixed 140 units in place of the 40-star share it had before.
                MainGrid.RowDefinitions[0].Height = 20;
                MainGrid.RowDefinitions[1].Height = 0;
                MainGrid.RowDefinitions[2].Height = 140;
                MainGrid.RowDefinitions[3].Height = 50;
                MainGrid.RowDefinitions[4].Height = 50;
                MainGrid.RowDefinitions[5].Height = 50;
                MainGrid.RowDefinitions[6].Height = 50;
                MainGrid.RowDefinitions[7].Height = 50;
                MainGrid.RowDefinitions[8].Height = 0;
                MainGrid.RowDefinitions[9].Height = 0;
            }
        }

        private void InputUnfocused(object sender, EventArgs args)
        {
            // Restores the layout on every unfocus, including when focus moves straight from one
            // entry to the other. InputFocused then runs again for the newly focused entry.
            ResetLayout();
        }
    }
}

/*
 * Builds the password-change screen and adapts its grid layout when the on-screen keyboard is
 * likely to appear. The constructor prepares two ten-row layouts, applies the proportional one,
 * hides navigation chrome and binds a ChangePasswordViewModel. While the page is visible, focusing
 * any of the three password entries compacts the grid and losing focus restores it. Android swaps
 * whole row collections, while iOS edits the heights of the rows already in place. Errors that the
 * view model sends through MessagingCenter are shown as failure popups.
 */
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Helper;
using Weltevio.Xamarin.Base.Common.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        private readonly ChangePasswordViewModel _vm;
        /// <summary>
        /// Proportional layout that the constructor and Android focus loss apply. On iOS,
        /// InputFocused and ResetLayout edit these same RowDefinition objects in place, because
        /// this collection is the one left on the grid.
        /// </summary>
        private readonly RowDefinitionCollection _defaultRowDefinitionCollection;
        /// <summary>
        /// Compact layout for Android while an entry has focus. Rows 1, 8 and 9 collapse to 0, the
        /// inputs size themselves, and the fixed rows add up to 40 + 13 + 5 = 58.
        /// </summary>
        private readonly RowDefinitionCollection _softInputRowDefinitionCollection;

        public ChangePasswordPage(bool forceChangePassword)
        {
            _defaultRowDefinitionCollection = new RowDefinitionCollection
            {
                new RowDefinition { Height = 40 },
                new RowDefinition { Height = new GridLength(8, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(35, GridUnitType.Star) },
                new RowDefinition { Height = 5 },//MarginTop
                new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },//Input 1
                new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },//Input 2
                new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },//Input 3
                new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },//Buttons
                new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Star) }//Empty placeholder
            };

            _softInputRowDefinitionCollection = new RowDefinitionCollection
            {
                new RowDefinition { Height = 40 },
                new RowDefinition { Height = 0 },
                new RowDefinition { Height = 13 },
                new RowDefinition { Height = 5 },//MarginTop
                new RowDefinition { Height = GridLength.Auto },//Input 1
                new RowDefinition { Height = GridLength.Auto },//Input 2
                new RowDefinition { Height = GridLength.Auto },//Input 3
                new RowDefinition { Height = GridLength.Auto },//Buttons
                new RowDefinition { Height = 0 },
                new RowDefinition { Height = 0 }//Empty placeholder
            };

            InitializeComponent();

            // firstLoad forces the default collection onto the grid on every platform, so the iOS
            // index writes later always find ten rows.
            ResetLayout(true);
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            // The view model receives this page's Navigation and the flag saying whether the
            // change is forced.
            _vm = new ChangePasswordViewModel(Navigation, forceChangePassword);
            BindingContext = _vm;
        }

        private void ResetLayout(bool firstLoad = false)
        {
            // Android and the first load replace the whole collection. On any other platform after
            // the first load, nothing is changed.
            if (Device.RuntimePlatform == "Android" || firstLoad)
            {
                MainGrid.RowDefinitions = _defaultRowDefinitionCollection;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                // Shows the header again and writes star heights back into rows 0 to 9. The grid
                // must keep exactly ten rows or these index writes would fail.
                LabelHeader.IsVisible = true;
                MainGrid.RowDefinitions[0].Height = 40;
                MainGrid.RowDefinitions[1].Height = new GridLength(8, GridUnitType.Star);
                MainGrid.RowDefinitions[2].Height = new GridLength(40, GridUnitType.Star);
                MainGrid.RowDefinitions[3].Height = 5;
                MainGrid.RowDefinitions[4].Height = new GridLength(10, GridUnitType.Star);
                MainGrid.RowDefinitions[5].Height = new GridLength(10, GridUnitType.Star);
                MainGrid.RowDefinitions[6].Height = new GridLength(10, GridUnitType.Star);
                MainGrid.RowDefinitions[7].Height = new GridLength(10, GridUnitType.Star);
                MainGrid.RowDefinitions[8].Height = new GridLength(5, GridUnitType.Star);
                MainGrid.RowDefinitions[9].Height = new GridLength(5, GridUnitType.Star);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Focused
            EntryOldPassword.Focused += InputFocused;
            EntryNewPassword.Focused += InputFocused;
            EntryNewPasswordConfirm.Focused += InputFocused;
            //Unfocused
            EntryOldPassword.Unfocused += InputUnfocused;
            EntryNewPassword.Unfocused += InputUnfocused;
            EntryNewPasswordConfirm.Unfocused += InputUnfocused;

            MessagingCenterSubscription();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            //Focused
            EntryOldPassword.Focused -= InputFocused;
            EntryNewPassword.Focused -= InputFocused;
            EntryNewPasswordConfirm.Focused -= InputFocused;
            //Unfocused
            EntryOldPassword.Unfocused -= InputUnfocused;
            EntryNewPassword.Unfocused -= InputUnfocused;
            EntryNewPasswordConfirm.Unfocused -= InputUnfocused;

            MessagingCenterUnsubscription();
        }

        private void MessagingCenterSubscription()
        {
            // The subscription is registered with _vm as the subscriber object. Unsubscribe must
            // pass that same object and message name to remove it.
            MessagingCenter.Subscribe<ChangePasswordViewModel, string>(_vm, "ChangePasswordError", (sender, args) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(ErrorMessageResource.Error, args, ErrorMessageResource.OK, DisplayAlertHelper.PopupIcon.Failure);
            });
        }

        private void MessagingCenterUnsubscription()
        {
            MessagingCenter.Unsubscribe<ChangePasswordViewModel, string>(_vm, "ChangePasswordError");
        }

        private void InputFocused(object sender, System.EventArgs args)
        {
            if (Device.RuntimePlatform == "Android")
            {
                // Android gets the compact collection in one assignment, so InputUnfocused can
                // restore the default just as simply.
                MainGrid.RowDefinitions = _softInputRowDefinitionCollection;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                // iOS hides the header and fixes every row height: 15 + 0 + 140 + 0 + 4 × 45 + 0 +
                // 0 = 335 units in total.
                LabelHeader.IsVisible = false;
                MainGrid.RowDefinitions[0].Height = 15;
                MainGrid.RowDefinitions[1].Height = 0;
                MainGrid.RowDefinitions[2].Height = 140;
                MainGrid.RowDefinitions[3].Height = 0;
                MainGrid.RowDefinitions[4].Height = 45;
                MainGrid.RowDefinitions[5].Height = 45;
                MainGrid.RowDefinitions[6].Height = 45;
                MainGrid.RowDefinitions[7].Height = 45;
                MainGrid.RowDefinitions[8].Height = 0;
                MainGrid.RowDefinitions[9].Height = 0;
            }
        }

        private void InputUnfocused(object sender, System.EventArgs args)
        {
            // firstLoad stays false here, so iOS restores heights in place instead of swapping
            // collections.
            ResetLayout();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is never popped.
            // Global.CloseApp is called in its place.
            Global.CloseApp(this);
            return true;
        }
    }
}

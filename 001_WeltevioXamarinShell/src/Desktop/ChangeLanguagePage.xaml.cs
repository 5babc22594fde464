/*
 * Lets the user change the app language after confirming. The page binds to its view model and,
 * only while shown, listens for its "DoYouConfirm" message carrying a culture name. On
 * confirmation the culture is applied, saved in application properties and the app is closed.
 */
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Resource;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeLanguagePage : ContentPage
    {
        private ChangeLanguagePageViewModel _vm;

        public ChangeLanguagePage()
        {
            InitializeComponent();

            _vm = new ChangeLanguagePageViewModel(Navigation);

            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unsubscribe in OnDisappearing, so the handler is registered only
            // while the page is visible.
            MessagingCenterSubscription();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenterUnsubscription();
        }

        private async void MessagingCenterSubscription()
        {
            // The subscriber key is _vm, so the unsubscribe must pass the same instance and
            // message name.
            MessagingCenter.Subscribe<ChangeLanguagePageViewModel, string>(_vm, "DoYouConfirm", async (model, s) =>
            {
                var answer =
                    await Base.Common.Helper.DisplayAlertHelper.DisplaySfPopupAlert(
                        ErrorMessageResource.Warning,
                        ErrorMessageResource.MustCloseApp,
                        FieldsResource.Cancel,
                        Base.Common.Helper.DisplayAlertHelper.PopupIcon.Alert,
                        ErrorMessageResource.OK
                        );

                // Nothing changes unless the popup returns true.
                if (answer)
                {
                    ShellService.SetCurrentCulture(new CultureInfo(s));

                    global::Xamarin.Forms.Application.Current.Properties["CultureName"] = s;

                    // Awaited before closing so the saved culture name is persisted for the next
                    // start.
                    await global::Xamarin.Forms.Application.Current.SavePropertiesAsync();

                    Global.ForceCloseApp();
                }
            });
        }

        private void MessagingCenterUnsubscription()
        {
            MessagingCenter.Unsubscribe<ChangeLanguagePageViewModel, string>(_vm, "DoYouConfirm");
        }
    }
}

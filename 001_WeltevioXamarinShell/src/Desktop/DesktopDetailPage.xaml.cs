using Microsoft.AppCenter.Push;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Helper;
using Weltevio.Xamarin.Base.Common.Resource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesktopDetailPage : ContentPage
    {
        private DesktopDetailPageViewModel _vm;
        /// <summary>
        /// Static, so the push handlers are attached once per process rather than once per page
        /// instance; a second DesktopDetailPage would otherwise add duplicate handlers and show
        /// each notification twice.
        /// </summary>
        private static bool _pushNotificationInited;
        /// <summary>
        /// Set by the push handler and cleared after the pop-up is shown, so a given title/message
        /// pair is displayed at most once.
        /// </summary>
        private static string _notificationTitle;
        private static string _notificationMessage;

        public DesktopDetailPage()
        {
            InitializeComponent();

            _vm = new DesktopDetailPageViewModel(Navigation);
            BindingContext = _vm;

            ShellService.DesktopManager.SetDetailPage(_vm, this);
        }

        protected override bool OnBackButtonPressed()
        {

            // Returning true consumes the back press, so the app closes instead of popping this
            // page.
            Global.CloseApp(this);
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenterSubscription();

            InitPushNotification();

            _vm.IsLoggedIn = Global.IsLoginSuccessful;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only the view-model subscriptions are removed here; the static push subscription
            // stays for the life of the process.
            MessagingCenterUnsubscription();
        }

        #region Message Center

        private void MessagingCenterSubscription()
        {
            // Subscriptions are added in OnAppearing and removed in OnDisappearing, so update
            // prompts and menu changes reach the page only while it is visible.
            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "CriticalUpdate", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Error,
                    ErrorMessageResource.CriticalUpdate,
                    ErrorMessageResource.No,
                    DisplayAlertHelper.PopupIcon.Error,
                    ErrorMessageResource.Yes)
                    .ContinueWith(GetLatestVesion(true));
            });

            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "ModerateUpdate", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Warning,
                    ErrorMessageResource.ModerateUpdate,
                    ErrorMessageResource.No,
                    DisplayAlertHelper.PopupIcon.Warning,
                    ErrorMessageResource.Yes)
                    .ContinueWith(GetLatestVesion(false));
            });

            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "NonsignificantUpdate", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Notice,
                    ErrorMessageResource.NonsignificantUpdate,
                    ErrorMessageResource.No,
                    DisplayAlertHelper.PopupIcon.Success,
                    ErrorMessageResource.Yes)
                    .ContinueWith(GetLatestVesion(false));
            });

            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "UnknownError", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Error,
                    ErrorMessageResource.Unknown1,
                    ErrorMessageResource.OK,
                    DisplayAlertHelper.PopupIcon.Error);
            });

            MessagingCenter.Subscribe<DesktopDetailPageViewModel, List<MenuPage>>(this._vm, "SetMenuItems", (model, menuItems) =>
            {
                MenuSFRotator.ItemsSource = menuItems;
                MenuSFRotator.Refresh();
            });
        }

        private void InitPushNotification()
        {
            if (_pushNotificationInited)
                return;

            _pushNotificationInited = true;

            // Subscribed on Application.Current and never unsubscribed, so notifications keep
            // arriving while this page is hidden.
            MessagingCenter.Subscribe<Application>(Application.Current, "PushNotification", (model) =>
            {
                if (!string.IsNullOrEmpty(_notificationTitle) && !string.IsNullOrEmpty(_notificationMessage))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Waits 7.5 seconds (1500 ms * 5) before showing the pop-up, which holds
                        // back the pop-up when the notification arrives while the app is still
                        // starting.
                        await Task.Delay(1500 * 5);
                        DisplayAlertHelper.DisplaySfPopupAlert(
                                _notificationTitle,
                                _notificationMessage,
                                ErrorMessageResource.OK,
                                DisplayAlertHelper.PopupIcon.Wait);

                        // Cleared only after the pop-up call, so a notification that arrives
                        // during the delay overwrites these fields and its text is the one
                        // displayed.
                        _notificationTitle = null;
                        _notificationMessage = null;
                    });
                }
            });

            Push.PushNotificationReceived += (sender, e) =>
            {
                // Notifications without custom data carry nothing to display, so no message is
                // sent.
                if (e.CustomData != null)
                {
                    // A missing "title" key sets the title to null, and the pop-up is then
                    // skipped.
                    e.CustomData.TryGetValue("title", out _notificationTitle);
                    e.CustomData.TryGetValue("msg1", out var msg1);
                    e.CustomData.TryGetValue("msg2", out var msg2);
                    e.CustomData.TryGetValue("msg3", out var msg3);
                    e.CustomData.TryGetValue("msg4", out var msg4);
                    e.CustomData.TryGetValue("msg5", out var msg5);

                    // String concatenation treats missing parts as empty, so any subset of
                    // msg1..msg5 works; if all are missing the message is empty and nothing is
                    // shown.
                    _notificationMessage = msg1 + msg2 + msg3 + msg4 + msg5;

                    MessagingCenter.Send(Application.Current, "PushNotification");
                }
            };
        }

        private void MessagingCenterUnsubscription()
        {
            MessagingCenter.Unsubscribe<DesktopDetailPageViewModel>(this._vm, "CriticalUpdate");
            MessagingCenter.Unsubscribe<DesktopDetailPageViewModel>(this._vm, "ModerateUpdate");
            MessagingCenter.Unsubscribe<DesktopDetailPageViewModel>(this._vm, "NonsignificantUpdate");
            MessagingCenter.Unsubscribe<DesktopDetailPageViewModel>(this._vm, "UnknownError");
            MessagingCenter.Unsubscribe<DesktopDetailPageViewModel, List<MenuPage>>(this._vm, "SetMenuItems");
        }
        #endregion


        #region Event Handler
        private void ListViewMenuItem_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            // ListView using default behavior also to display the selected item. To restore the default behavior set selectedItem to null after tapping was handled.
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// The continuation reads t.Result, which assumes the pop-up task completes and does not
        /// fault; true means the user chose the Yes button.
        /// </summary>
        private static Action<Task<bool>> GetLatestVesion(bool closeApp)
        {
            return async (Task<bool> t) =>
            {
                if (t.Result)
                {
                    bool result = await DependencyService.Get<IOpenAppService>().Launch("Bazaar://details?id=Weltevio.Xam.Android");
                    // Falls back to the store's web page when the store app cannot be launched.
                    if (!result)
                    {
                        Device.OpenUri(new Uri("https://cafebazaar.ir/app/Weltevio.Xam.Android/"));
                    }
                }
                // For a critical update the app closes whether or not the user agreed to update.
                if (closeApp)
                {
                    Global.ForceCloseApp();
                }
            };
        }
        #endregion
    }
}

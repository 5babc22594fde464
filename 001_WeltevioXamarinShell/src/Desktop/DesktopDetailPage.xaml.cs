/*
 * Builds a home screen in code with a background, a horizontal rotator of menu tile pages, a busy
 * overlay, an empty-list image and label, and a bottom bar with a logo, all bound to a
 * DesktopDetailPageViewModel. While the page is visible it listens for view-model messages that
 * show update prompts, an error popup or a new set of menu pages, and it drops those subscriptions
 * when it disappears. Push notification handling is wired once per process: the received title and
 * message are stored in static fields, and a message then triggers a delayed popup that shows
 * them. A nested loader builds each rotator page as a three-column grid of image and label tiles
 * bound to the page's Item1, Item2 and so on.
 */
using Microsoft.AppCenter.Push;
using Syncfusion.SfRotator.XForms;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Helper;
using Weltevio.Xamarin.Base.Common.Resource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesktopDetailPage : ContentPage
    {
        /// <summary>
        /// Binding context of the page, and the subscriber object that every view-model
        /// subscription and unsubscription is keyed on.
        /// </summary>
        private DesktopDetailPageViewModel _vm;
        /// <summary>
        /// Static, so the push wiring runs only once per process however many times a page is
        /// created or appears.
        /// </summary>
        private static bool _pushNotificationInited;
        /// <summary>
        /// Written by the push-received handler and read, then cleared, by the delayed popup.
        /// </summary>
        private static string _notificationTitle;
        private static string _notificationMessage;
        /// <summary>
        /// Set to this page and looked up by name from the tile template to reach
        /// MenuItemTappedCommand.
        /// </summary>
        private DesktopDetailPage DesktopDetail;
        private SfRotator MenuSFRotator;
        private Label LblMenuItemAmount;

        public DesktopDetailPage()
        {
            InitializeComponent();

            _vm = new DesktopDetailPageViewModel(Navigation);
            BindingContext = _vm;

            // Hands both the view model and this page to the desktop manager.
            ShellService.DesktopManager.SetDetailPage(_vm, this);
        }

        /// <summary>
        /// Children are stacked in the order they are added, so the background is drawn at the
        /// bottom and the bottom bar and logo on top. The rotator stops 70 units above the bottom,
        /// and that strip holds the 60-high bar, its thin line and the logo. The DataTemplate is
        /// created twice because the loader's search list must contain the template it belongs to.
        /// The first instance is only a placeholder, which is replaced in slot 0 once the real
        /// template exists.
        /// </summary>
        private void InitializeComponent()
        {
            DesktopDetail = this;
            // Registered so that the tiles' template finds this page, whose binding context holds
            // MenuItemTappedCommand.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("DesktopDetail", this);
            Title = " ";

            var layout = new RelativeLayout { Padding = new Thickness(0) };

            var backgroundImage = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "Image_Background00.png",
                Opacity = 1,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
            };
            layout.Children.Add(backgroundImage,
                null,
                null,
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            MenuSFRotator = new SfRotator
            {
                EnableLooping = false,
                NavigationDelay = 1000,
                NavigationDirection = NavigationDirection.Horizontal,
                NavigationStripPosition = NavigationStripPosition.Bottom,
                NavigationStripMode = NavigationStripMode.Dots,
                DotsBorderColor = Color.White,
                SelectedDotColor = Color.White,
                UnselectedDotColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            var menuItemTemplate = new DataTemplate();
            var templateLoader = new MenuItemTemplateLoader
            {
                parentValues = new object[] { menuItemTemplate, MenuSFRotator, layout, this },
                root = this
            };
            menuItemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues[0] = menuItemTemplate;
            MenuSFRotator.ItemTemplate = menuItemTemplate;
            layout.Children.Add(MenuSFRotator,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - 70));

            var waitingBox = new BoxView
            {
                IsEnabled = false,
                Style = (Style)Application.Current.Resources["WaitingBoxViewStyle"],
                BackgroundColor = Color.Transparent
            };
            waitingBox.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            layout.Children.Add(waitingBox,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            var busyIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsEnabled = true,
                Style = (Style)Application.Current.Resources["DefaultActivityIndicatorStyle"]
            };
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            layout.Children.Add(busyIndicator,
                Constraint.RelativeToParent(parent => parent.Width * 0.5 - 25),
                Constraint.RelativeToParent(parent => parent.Height * 0.5 - 25),
                Constraint.Constant(50),
                Constraint.Constant(50));

            var emptyListImage = new Image
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "Image_Cloud.png"
            };
            emptyListImage.SetBinding(VisualElement.IsVisibleProperty, "ListIsEmpty");
            layout.Children.Add(emptyListImage,
                Constraint.RelativeToParent(parent => parent.Width * 0.5 - 75),
                Constraint.RelativeToParent(parent => parent.Height * 0.5 - 150),
                Constraint.Constant(150),
                Constraint.Constant(150));

            LblMenuItemAmount = new Label
            {
                Text = "موردی یافت نشد!",
                Style = (Style)Application.Current.Resources["DefaultLabelStyle"],
                HorizontalOptions = LayoutOptions.Center
            };
            LblMenuItemAmount.SetBinding(VisualElement.IsVisibleProperty, "ListIsEmpty");
            layout.Children.Add(LblMenuItemAmount,
                Constraint.RelativeToParent(parent => parent.Width * 0.5 - 75),
                Constraint.RelativeToParent(parent => parent.Height * 0.45),
                Constraint.Constant(150),
                Constraint.Constant(50));

            var bottomBar = new BoxView
            {
                Color = (Color)Application.Current.Resources["PrimaryDarkColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout.Children.Add(bottomBar,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height - 70),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(60));

            var bottomBarLine = new BoxView
            {
                Color = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            layout.Children.Add(bottomBarLine,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height - 70),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(0.4));

            var logoImage = new Image
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "Image_Logo.png"
            };
            layout.Children.Add(logoImage,
                Constraint.RelativeToParent(parent => parent.Width * 0.5 - 25),
                Constraint.RelativeToParent(parent => parent.Height - 65),
                Constraint.Constant(50),
                Constraint.Constant(50));

            Content = layout;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the only effect is Global.CloseApp.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            Global.CloseApp(this);
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing on each appearance is paired with unsubscribing on each disappearance,
            // so handlers do not pile up.
            MessagingCenterSubscription();

            InitPushNotification();

            // Login state is copied again on every appearance, so the view model sees changes made
            // on other pages.
            _vm.IsLoggedIn = Global.IsLoginSuccessful;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterUnsubscription();
        }

        #region Message Center

        /// <summary>
        /// No source filter is given, so a message from any DesktopDetailPageViewModel reaches
        /// these handlers; _vm only identifies the subscription for removal.
        /// </summary>
        private void MessagingCenterSubscription()
        {
            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "CriticalUpdate", (model) =>
            {
                // The popup yields a Task<bool>. For a critical update the continuation
                // force-closes the app after the store step, whatever the answer was.
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Error,
                    ErrorMessageResource.CriticalUpdate,
                    ErrorMessageResource.No,
                    DisplayAlertHelper.PopupIcon.Error,
                    ErrorMessageResource.Yes)
                    .ContinueWith(GetLatestVersion(true));
            });

            // Same prompt flow, but closeApp is false, so the app keeps running after the answer.
            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "ModerateUpdate", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Warning,
                    ErrorMessageResource.ModerateUpdate,
                    ErrorMessageResource.No,
                    DisplayAlertHelper.PopupIcon.Warning,
                    ErrorMessageResource.Yes)
                    .ContinueWith(GetLatestVersion(false));
            });

            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "NonsignificantUpdate", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Notice,
                    ErrorMessageResource.NonsignificantUpdate,
                    ErrorMessageResource.No,
                    DisplayAlertHelper.PopupIcon.Success,
                    ErrorMessageResource.Yes)
                    .ContinueWith(GetLatestVersion(false));
            });

            // Only an OK button and no continuation, so nothing follows the popup.
            MessagingCenter.Subscribe<DesktopDetailPageViewModel>(_vm, "UnknownError", (model) =>
            {
                DisplayAlertHelper.DisplaySfPopupAlert(
                    ErrorMessageResource.Error,
                    ErrorMessageResource.Unknown1,
                    ErrorMessageResource.OK,
                    DisplayAlertHelper.PopupIcon.Error);
            });

            // Each MenuPage in the list becomes one rotator page built by MenuItemTemplateLoader,
            // and Refresh makes the rotator redraw with the new source.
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

            // Subscribed once per process, by this type rather than the first App (which a later
            // start replaces), and never unsubscribed, so notifications keep arriving while this
            // page is hidden.
            MessagingCenter.Subscribe<Application>(typeof(DesktopDetailPage), "PushNotification", (model) =>
            {
                // Nothing is shown unless both the title and the joined message are non-empty.
                if (!string.IsNullOrEmpty(_notificationTitle) && !string.IsNullOrEmpty(_notificationMessage))
                {
                    // Each pop-up keeps its own text, so a notification that arrives during the
                    // delay does not replace it.
                    var title = _notificationTitle;
                    var message = _notificationMessage;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // 1500 * 5 gives a 7500 ms wait before the popup appears.
                        await Task.Delay(1500 * 5);
                        DisplayAlertHelper.DisplaySfPopupAlert(
                                title,
                                message,
                                ErrorMessageResource.OK,
                                DisplayAlertHelper.PopupIcon.Wait);

                        // Cleared so that a later PushNotification message without fresh data
                        // shows nothing.
                        _notificationTitle = null;
                        _notificationMessage = null;
                    });
                }
            });

            // Attached only once, because the static flag above guards this method.
            Push.PushNotificationReceived += (sender, e) =>
            {
                if (e.CustomData != null)
                {
                    // The title goes straight into the static field. A missing key leaves it null,
                    // which suppresses the popup.
                    e.CustomData.TryGetValue("title", out _notificationTitle);
                    e.CustomData.TryGetValue("msg1", out var msg1);
                    e.CustomData.TryGetValue("msg2", out var msg2);
                    e.CustomData.TryGetValue("msg3", out var msg3);
                    e.CustomData.TryGetValue("msg4", out var msg4);
                    e.CustomData.TryGetValue("msg5", out var msg5);

                    // Parts are joined in order, and missing parts are null and add nothing: msg1
                    // "ab", no msg2 and msg3 "cd" give "abcd".
                    _notificationMessage = msg1 + msg2 + msg3 + msg4 + msg5;

                    // Sent with Application.Current as the sender, matching the
                    // Subscribe<Application> above.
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
        /// <summary>
        /// Taps that carry no item are ignored.
        /// </summary>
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
        /// Builds the continuation for an update prompt; closeApp decides whether the app is closed
        /// afterwards.
        /// </summary>
        private static Action<Task<bool>> GetLatestVersion(bool closeApp)
        {
            return async (Task<bool> t) =>
            {
                if (t.Result)
                {
                    // Tries to open the store app first and falls back to the web page only when
                    // the launch reports false.
                    bool result = await DependencyService.Get<IOpenAppService>().Launch("Bazaar://details?id=Weltevio.Xam.Android");
                    if (!result)
                    {
                        Device.OpenUri(new Uri("https://cafebazaar.ir/app/Weltevio.Xam.Android/"));
                    }
                }
                if (closeApp)
                {
                    Global.ForceCloseApp();
                }
            };
        }
        #endregion

        /// <summary>
        /// Builds the visual tree for one rotator page and resolves names and resources by
        /// searching its parentValues list.
        /// </summary>
        sealed class MenuItemTemplateLoader
        {
            /// <summary>
            /// The template, the rotator, the layout and the page, searched in this order for
            /// names and resources.
            /// </summary>
            internal object[] parentValues;
            internal DesktopDetailPage root;

            /// <summary>
            /// Invoked by the DataTemplate for each rotator page. The grid has three equal columns
            /// and six rows that alternate between star-sized image rows and 70-high label rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { BackgroundColor = Color.Transparent };
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope (grid, nameScope);

                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (70) });
                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (70) });
                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (70) });

                // Resolves to this page through the name scope registered in InitializeComponent.
                // The label style is looked up once and then shared by every tile.
                var desktopDetail = FindByName ("DesktopDetail");
                var labelStyle = (Style)FindResource ("DesktopLabelStyle");

                // Tiles fill each row from the rightmost column to the leftmost.
                for (var index = 0; index < MenuHelper.PageSize; index++)
                    AddMenuItem (grid, nameScope, index + 1, index / 3 * 2, 2 - index % 3, desktopDetail, labelStyle);

                return grid;
            }

            /// <summary>
            /// Tile number n binds to ItemN.ImageName and ItemN.Title on the rotator page's
            /// MenuPage. For example, index 4 gives number 5, row 4 / 3 * 2 = 2 and column 2 - 4 %
            /// 3 = 1, and its label goes in row 3.
            /// </summary>
            void AddMenuItem (Grid grid, INameScope nameScope, int number, int row, int column, object desktopDetail, Style labelStyle)
            {
                var item = "Item" + number;

                var image = new Image {
                    Margin = new Thickness (15, 15, 15, 0),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                // Names go into this grid's own scope, so the same names repeat safely across
                // rotator pages.
                nameScope.RegisterName ("BtnMenuItem" + number, image);
                if (image.StyleId == null)
                    image.StyleId = "BtnMenuItem" + number;
                Grid.SetRow (image, row);
                Grid.SetColumn (image, column);
                image.SetBinding (Image.SourceProperty, new Binding (item + ".ImageName"));

                var tapGestureRecognizer = new TapGestureRecognizer ();
                // The command comes from the page's view model, while the parameter ".ItemN" is
                // the tile's item itself.
                tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.MenuItemTappedCommand", source: desktopDetail));
                tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("." + item));
                image.GestureRecognizers.Add (tapGestureRecognizer);
                grid.Children.Add (image);

                var label = new Label ();
                nameScope.RegisterName ("LblMenuItem" + number, label);
                if (label.StyleId == null)
                    label.StyleId = "LblMenuItem" + number;
                Grid.SetRow (label, row + 1);
                Grid.SetColumn (label, column);
                label.SetBinding (Label.TextProperty, new Binding (item + ".Title"));
                label.Style = labelStyle;
                grid.Children.Add (label);
            }

            /// <summary>
            /// Returns the first match in parentValues order. Entries that are not BindableObjects,
            /// or that have no name scope, are skipped, and null means no match.
            /// </summary>
            object FindByName (string name)
            {
                foreach (var value in parentValues) {
                    if (value is BindableObject bindable) {
                        var scope = NameScope.GetNameScope (bindable);
                        var found = scope?.FindByName (name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Element resources are checked in parentValues order before the application's
            /// resources. A miss returns null, which leaves the labels without a style.
            /// </summary>
            object FindResource (string key)
            {
                foreach (var value in parentValues) {
                    if (value is VisualElement element && element.Resources.TryGetValue (key, out var resource))
                        return resource;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out var applicationResource))
                    return applicationResource;
                return null;
            }
        }
    }
}

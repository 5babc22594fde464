using Xamarin.Forms;

using Syncfusion.SfRotator.XForms;
using Xamarin.Essentials;

namespace Weltevio.Xamarin.Shell.Desktop
{
    public partial class DesktopDetailPage : ContentPage
    {
        /// <summary>
        /// Layout is built in code; the rotator template needs this page as root.
        /// </summary>
        public DesktopDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Children are added in z-order: overlay, spinner and empty message sit above rotator.
        /// </summary>
        private void InitializeComponent()
        {
            DesktopDetail = this;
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
                Constraint.RelativeToParent(parent => parent.Width * 1 + 0),
                Constraint.RelativeToParent(parent => parent.Height * 1 - 70));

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
                Constraint.RelativeToParent(parent => parent.Width * 1 + 0),
                Constraint.RelativeToParent(parent => parent.Height * 1 + 0));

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
                Constraint.RelativeToParent(parent => parent.Height * 0.45 + 0),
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
                Constraint.RelativeToParent(parent => parent.Height * 1 - 70),
                Constraint.RelativeToParent(parent => parent.Width * 1 + 0),
                Constraint.Constant(60));

            var bottomBarLine = new BoxView
            {
                Color = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            layout.Children.Add(bottomBarLine,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height * 1 - 70),
                Constraint.RelativeToParent(parent => parent.Width * 1 + 0),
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
                Constraint.RelativeToParent(parent => parent.Height * 1 - 65),
                Constraint.Constant(50),
                Constraint.Constant(50));

            Content = layout;
        }
    }
}

/*
 * Desktop side-menu page: registers itself and a new view model with the shared desktop manager,
 * binds to it, closes the menu on back, and refreshes the login flag whenever it appears.
 */
using Weltevio.Xamarin.Base.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesktopMasterPage : ContentPage
    {
        public DesktopMasterPage()
        {
            InitializeComponent();
            Title = "☰";
            ShellService.DesktopManager.SetMasterPage(new DesktopMasterPageViewModel(Navigation), this);

            BindingContext = ShellService.DesktopManager.MasterPageViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            ShellService.DesktopManager.CloseSideMenu();
            // True marks the press handled, so default back navigation is skipped.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((DesktopMasterPageViewModel)ShellService.DesktopManager.MasterPageViewModel).IsLoggedIn = Global.IsLoginSuccessful;
        }
    }
}

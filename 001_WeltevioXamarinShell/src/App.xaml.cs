/*
 * Acts as the Xamarin.Forms application root. It loads the XAML resources, restores the saved
 * culture through ShellService (falling back to fa-IR), and builds the root navigation page with
 * the resulting flow direction. When the app starts, it starts App Center with analytics, crash
 * reporting and push, and sets a user id.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Push;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.General;
using Weltevio.Xamarin.Shell.Desktop;
using Syncfusion.Licensing;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace Weltevio.Xamarin.Shell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            // Registers the Syncfusion license before InitializeComponent builds any XAML.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // Must run before the culture is set, because SetCurrentCulture writes into
            // Application.Current.Resources, which InitializeComponent replaces with the XAML
            // dictionary.
            InitializeComponent();
            // On Android, the window resizes when the soft keyboard opens instead of panning the
            // content.
            Application.Current.On<global::Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            // The value saved under "CultureName" must be a name CultureInfo accepts, such as
            // "en-US"; otherwise the constructor throws and App construction fails.
            if (Application.Current.Properties.ContainsKey("CultureName"))
            {
                ShellService.SetCurrentCulture(new CultureInfo(Application.Current.Properties["CultureName"].ToString()));
            }
            else
            {
                ShellService.SetCurrentCulture(new CultureInfo("fa-IR"));
            }
            // MainPage is still null here, so SetCurrentCulture could not apply the direction; it
            // is copied onto the page explicitly below.
            var navigationPage = new NavigationPage(new DesktopPage())
            {
                BarBackgroundColor = Color.FromHex("2f405e"),
            };
            navigationPage.FlowDirection = ShellService.FlowDirection;

            MainPage = navigationPage;
        }

        protected override async void OnStart()
        {
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET",
                typeof(Analytics), typeof(Crashes), typeof(Push));
            // Every install reports the same fixed user id, "2".
            AppCenter.SetUserId("2");
        }

        /// <summary>
        /// OnSleep and OnResume do nothing, so no culture or other state is persisted here.
        /// </summary>
        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}

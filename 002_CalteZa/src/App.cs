using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa
{
    /// <summary>
    /// The application: the state all pages share. The platform sets the screen size in layout units.
    /// </summary>
    public class App : Application
    {
        public static int ScreenWidth;
        public static int ScreenHeight;

        /// <summary>
        /// The usage log, sent in batches (LogUserAction.sendLog).
        /// </summary>
        public static LogUserAction logUserAction = new LogUserAction();

        /// <summary>
        /// The ids of the start and goal rooms of the indoor route being chosen.
        /// </summary>
        public static int source;
        public static int destination;

        public ApplicationModel applicationModel { get; } = new ApplicationModel();

        /// <summary>
        /// The colours and font families the pages read from the resources, then the four tabs.
        /// </summary>
        public App()
        {
            Resources = new ResourceDictionary
            {
                { "Primary", Color.FromHex("#1D3557") },
                { "AppBlue", Color.FromHex("#2C7DA0") },
                { "AppOrange", Color.FromHex("#F3722C") },
                { "Orange", Color.FromHex("#FFA500") },
                { "White", Color.White },
                { "White2", Color.FromHex("#F7F7F7") },
                { "LightGray", Color.FromHex("#E6E6E6") },
                { "LightGrayBackground", Color.FromHex("#F2F2F2") },
                { "DarkGray", Color.FromHex("#8A8A8A") },
                { "DarkGray5", Color.FromHex("#2B2B2B") },
                { "SaclayGreen", Color.FromHex("#6A9F3A") },
                { "DeparturePinColor", Color.FromHex("#2E7D32") },
                { "ArrivalPinColor", Color.FromHex("#C62828") },
                { "OpenSansRegular", "OpenSans-Regular.ttf#OpenSans-Regular" },
                { "OpenSansSemiBold", "OpenSans-SemiBold.ttf#OpenSans-SemiBold" },
                { "OpenSansBold", "OpenSans-Bold.ttf#OpenSans-Bold" },
                { "FontAwesomeSolid", "FontAwesome5Solid.otf#Font Awesome 5 Free Solid" },
                { "CaltezaFont", "CaltezaFont.ttf#CaltezaFont" }
            };

            MainPage = new BaseTabbedPage();
        }

        /// <summary>
        /// Signs in again with the credentials the last sign-in stored, as the profile page does.
        /// </summary>
        protected override async void OnStart()
        {
            string username = await CredentialUtility.getUsername();
            string password = await CredentialUtility.getPassword();
            if (username != null && password != null)
            {
                await applicationModel.login(username, password);
            }
        }
    }
}

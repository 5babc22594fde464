/*
 * Keeps the app-wide culture in static state and applies it across the app: resource string
 * cultures, layout flow direction, and a platform-specific font resource. It is registered as a
 * dependency service, so every instance exposes the same static culture and one lazily created
 * DesktopManager through ICurrentCultureInfo and IShellService. SetCurrentCulture needs
 * Application.Current with its resource dictionary already loaded, and it may be called repeatedly
 * to switch language.
 */
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Desktop;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

[assembly: Dependency(typeof(Weltevio.Xamarin.Shell.ShellService))]

namespace Weltevio.Xamarin.Shell
{
    public class ShellService : ICurrentCultureInfo, IShellService
    {
        public static CultureInfo CurrentCulture { get; private set; }
        /// <summary>
        /// Only these two exact names switch to right-to-left; the match is case-sensitive against
        /// CultureInfo.Name, so a neutral "fa" stays left-to-right.
        /// </summary>
        static string[] _supportedRtlCultures = { "fa-IR", "ar-IQ" };
        /// <summary>
        /// Holds the last computed direction, which App copies onto the first page because MainPage
        /// does not exist yet at startup.
        /// </summary>
        public static FlowDirection FlowDirection;

        /// <summary>
        /// Sets the current culture.
        /// </summary>
        /// <param name="currentCulture">The current culture.</param>
        public static void SetCurrentCulture(CultureInfo currentCulture)
        {
            CurrentCulture = currentCulture;

            // From here on, both resource classes look up their strings in the chosen culture.
            ErrorMessageResource.Culture = CurrentCulture;
            FieldsResource.Culture = CurrentCulture;


            // For example, "ar-IQ" gives RightToLeft and "en-US" gives LeftToRight.
            FlowDirection = _supportedRtlCultures.Contains(CurrentCulture.Name)
                ? FlowDirection.RightToLeft
                : FlowDirection.LeftToRight;

            // MainPage is null during App construction, so the direction is only pushed here on
            // later calls.
            if (Application.Current.MainPage != null)
            {
                Application.Current.MainPage.FlowDirection = FlowDirection;
            }

            // On iOS every call sets the platform layout to either RTL or LTR; other platforms
            // never call the manager.
            if (FlowDirection == FlowDirection.RightToLeft &&
                Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the layout direction is also applied through the platform service.
                DependencyService.Get<IFlowDirectionManager>().SetLayoutRtl();
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                DependencyService.Get<IFlowDirectionManager>().SetLayoutLtr();
            }

            // The key is removed first because ResourceDictionary.Add throws on a duplicate key,
            // and each culture change adds the key again.
            if (Application.Current.Resources.ContainsKey("FontFamilyOnPlatform"))
                Application.Current.Resources.Remove("FontFamilyOnPlatform");

            if (Device.RuntimePlatform == Device.Android)
            {
                // Cultures other than these three leave the key unset on Android and iOS.
                switch (CurrentCulture.Name)
                {
                    case "fa-IR":
                    case "ar-IQ":
                        Application.Current.Resources.Add("FontFamilyOnPlatform",
                            "IRANSansWeb_FaNum.ttf#IRANSansWeb(FaNum)");
                        break;
                    case "en-US":
                        Application.Current.Resources.Add("FontFamilyOnPlatform", "OpenSans-Regular.ttf#Open Sans");
                        break;
                }
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                switch (CurrentCulture.Name)
                {
                    case "fa-IR":
                    case "ar-IQ":
                        Application.Current.Resources.Add("FontFamilyOnPlatform", "IRANSansWeb(FaNum)");
                        break;
                    case "en-US":
                        Application.Current.Resources.Add("FontFamilyOnPlatform", "Open Sans");
                        break;
                }
            }
            else
            {
                // Any other platform gets this single font, whatever the culture.
                Application.Current.Resources.Add("FontFamilyOnPlatform", "/Assets/Fonts/BYekan.otf#B Yekan");
            }
        }

        private static DesktopManager _desktopManager;
        /// <summary>
        /// The manager is created on first access and then shared through the static field.
        /// </summary>
        public static DesktopManager DesktopManager => _desktopManager ?? (_desktopManager = new DesktopManager());

        /// <summary>
        /// Gets the current culture.
        /// </summary>
        /// <returns></returns>
        public CultureInfo GetCurrentCulture()
        {
            // Returns the static value, so every instance sees the same culture, which is null
            // until SetCurrentCulture runs.
            return CurrentCulture;
        }

        /// <summary>
        /// This explicit interface member returns the same shared static manager.
        /// </summary>
        IDesktopManager IShellService.DesktopManager()
        {
            return DesktopManager;
        }
    }
}

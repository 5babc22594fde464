using System.Globalization;
using System.Threading.Tasks;

namespace Weltevio.Xamarin.Base.Common
{
    /// <summary>
    /// Gives the culture the app runs in.
    /// </summary>
    public interface ICurrentCultureInfo
    {
        CultureInfo GetCurrentCulture();
    }

    /// <summary>
    /// The shell's services that the library reaches through DependencyService.
    /// </summary>
    public interface IShellService
    {
        IDesktopManager DesktopManager();
    }

    /// <summary>
    /// Clears the signed-in person from the desktop on sign-out.
    /// </summary>
    public interface IDesktopManager
    {
        void UnsetPartyName();

        void UnsetPhoto();

        void UnsetIsLoggedIn();
    }

    /// <summary>
    /// Opens another app on the phone by its URI; the platform project provides it.
    /// </summary>
    public interface IOpenAppService
    {
        /// <returns>False when no app can open the URI.</returns>
        Task<bool> Launch(string uri);
    }
}

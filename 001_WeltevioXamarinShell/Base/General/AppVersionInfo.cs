using System.Reflection;

namespace Weltevio.Xamarin.Base.General
{
    /// <summary>
    /// The version of the app, read from its assembly; the server picks the menu by it.
    /// </summary>
    public class AppVersionInfo
    {
        public AppVersionInfo(Assembly appAssembly)
        {
            AppVersion = appAssembly.GetName().Version.ToString(3);
        }

        public string AppVersion { get; }
    }
}

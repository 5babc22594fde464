// The phone stand-in: starts CalteZa as its Android head did: every address the app uses points at
// the CaltezaServer stand-in, the screen size in layout units, then the real App.
using CalteZa;
using CalteZa.Utils;
using Xamarin.Forms;

namespace FormsHost
{
    public static class CaltezaStart
    {
        public const string Server = "http://127.0.0.1:5090";

        public static Application Start(string server)
        {
            server = (server ?? Server).TrimEnd('/');
            StaticParameters.BASE_URL = server;
            StaticParameters.PLAN_URL = server + "/plan?";
            StaticParameters.ITACA_BASE_URL = server;
            StaticParameters.RECOMMENDERSYSTEM = server + "/api/rs/get/";
            StaticParameters.NOMINATIM_URL = server;
            StaticParameters.FIREBASE_URL = server + "/";
            App.ScreenWidth = (int)Device.Info.ScaledScreenSize.Width;
            App.ScreenHeight = (int)Device.Info.ScaledScreenSize.Height;
            return Platform.Start(() => new App());
        }
    }
}

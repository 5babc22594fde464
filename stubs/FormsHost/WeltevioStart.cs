// The phone stand-in: starts the Weltevio shell as its Android head did: the server address, the
// platform services (opening another app, layout direction), the SMS receiver that hands a code to
// the second-factor view model as "OtpReceived", then the real App.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Web;
using Weltevio.Xamarin.Shell;
using Weltevio.Xamarin.Shell.Authentication;
using Xamarin.Forms;

namespace FormsHost
{
    public static class WeltevioStart
    {
        public const string Server = "http://127.0.0.1:5080";

        public static Application Start(string server)
        {
            HttpClientHelper.ServerAddress = server ?? Server;
            DependencyService.RegisterSingleton<IOpenAppService>(new OpenAppService());
            DependencyService.RegisterSingleton<IFlowDirectionManager>(new FlowDirectionManager());
            // The receiver reads the code (the last run of digits) from the SMS and sends it as a view model
            // that does not listen itself.
            Screen.Sms = text => MessagingCenter.Send(new SecondFactorPageViewModel(null, false), "OtpReceived",
                Regex.Matches(text, @"\d{4,}").Cast<Match>().LastOrDefault()?.Value ?? text.Trim());
            return Platform.Start(() => new App());
        }

        /// <summary>The phone has no other apps than its browser: web addresses open, other schemes do not.</summary>
        sealed class OpenAppService : IOpenAppService
        {
            public Task<bool> Launch(string uri)
            {
                var web = Uri.TryCreate(uri, UriKind.Absolute, out var address) && (address.Scheme == Uri.UriSchemeHttp || address.Scheme == Uri.UriSchemeHttps);
                if (web) Device.PlatformServices.OpenUriAction(address);
                return Task.FromResult(web);
            }
        }

        sealed class FlowDirectionManager : IFlowDirectionManager
        {
            public void SetLayoutRtl() => Device.SetFlowDirection(FlowDirection.RightToLeft);

            public void SetLayoutLtr() => Device.SetFlowDirection(FlowDirection.LeftToRight);
        }
    }
}

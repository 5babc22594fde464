// Stand-in for Plugin.Fingerprint 1.x, which no registry serves for this target: availability is
// the phone's setting (Stubs.Phone.FingerprintAvailable), and AuthenticateAsync shows the sensor
// prompt as a device question (Stubs.Phone.Ask) that the user answers "ok" to authenticate.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static FingerprintImplementation Current { get; } = new FingerprintImplementation();
    }

    public class FingerprintImplementation
    {
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) =>
            Task.FromResult(Stubs.Phone.FingerprintAvailable);

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            if (!Stubs.Phone.FingerprintAvailable)
                return new FingerprintAuthenticationResult(false);
            var answer = await Stubs.Phone.Ask($"{authRequestConfig.Reason} [ok | {authRequestConfig.CancelTitle} | {authRequestConfig.FallbackTitle}]");
            return new FingerprintAuthenticationResult(answer == "ok");
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }

        public bool UseDialog { get; set; }

        public string CancelTitle { get; set; }

        public string FallbackTitle { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResult(bool authenticated)
        {
            Authenticated = authenticated;
        }

        public bool Authenticated { get; }
    }
}

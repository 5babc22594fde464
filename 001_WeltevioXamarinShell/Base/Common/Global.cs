using System.Threading.Tasks;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response;
using Weltevio.Xamarin.Base.General;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common
{
    /// <summary>
    /// The session: the credential, kept in secure storage as "oauth_token" = "username:password"
    /// for the fingerprint sign-in, the sign-in answers of both factors, and closing the app.
    /// </summary>
    public static class Global
    {
        #region Fields

        private const string CredentialKey = "oauth_token";

        private static AppVersionInfo _appVersion;

        #endregion

        #region Properties

        /// <summary>
        /// True only after the second factor succeeded.
        /// </summary>
        public static bool IsLoginSuccessful { get; private set; }

        /// <summary>
        /// Null until the first factor succeeds.
        /// </summary>
        public static LoginResponse LoginResponse { get; private set; }

        public static bool ForceChangePassword => LoginResponse?.ForceChangePassword == true;

        public static string Username { get; private set; }

        /// <summary>
        /// "username:password" of the session, sent with the authenticated service calls.
        /// </summary>
        internal static string Credential { get; private set; }

        public static AppVersionInfo AppVersion =>
            _appVersion ?? (_appVersion = new AppVersionInfo(Application.Current.GetType().Assembly));

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the credential after the first factor, or after a password change.
        /// </summary>
        public static void SetCredential(string username, string password, LoginResponse loginResponse)
        {
            Username = username;
            Credential = $"{username}:{password}";
            LoginResponse = loginResponse;
            SecureStorage.SetAsync(CredentialKey, Credential);
        }

        /// <summary>
        /// Completes the sign-in with the second factor's answer.
        /// </summary>
        public static void SetCredential(LoginResponse loginResponse)
        {
            LoginResponse = loginResponse;
            IsLoginSuccessful = true;
        }

        /// <summary>
        /// Signs out: forgets the credential and clears the side menu's name, photo and signed-in
        /// state.
        /// </summary>
        public static Task ClearCredential()
        {
            Username = null;
            Credential = null;
            LoginResponse = null;
            IsLoginSuccessful = false;
            SecureStorage.Remove(CredentialKey);

            var desktopManager = DependencyService.Get<IShellService>().DesktopManager();
            desktopManager.UnsetPartyName();
            desktopManager.UnsetPhoto();
            desktopManager.UnsetIsLoggedIn();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaves the app when Back is pressed on one of its first pages.
        /// </summary>
        /// <param name="page">The page on which Back was pressed.</param>
        public static void CloseApp(Page page) => ForceCloseApp();

        public static void ForceCloseApp() => Application.Current.Quit();

        #endregion
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using FormsHost;
using Microsoft.AspNetCore.Builder;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Desktop;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Weltevio.Tests
{
    /// <summary>
    /// The app as its user has it: the server stand-in on a free loopback port, a phone with its
    /// own data folder, and the real App started by the phone's Weltevio start file. Commands go
    /// to the phone's text screen; the SMS the server sends is read from its output.
    /// </summary>
    internal sealed class PhoneSession : IDisposable
    {
        #region Fields

        private static readonly StringWriter _serverOutput = new StringWriter();
        private readonly WebApplication _server;
        private readonly string _url;
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "weltevio-tests", Path.GetRandomFileName());

        #endregion

        #region Constructors

        static PhoneSession() => Console.SetOut(TextWriter.Synchronized(_serverOutput));

        /// <param name="dataFile">The server's data; null for its data.json.</param>
        /// <param name="serverPath">Appended to the server address the app is given.</param>
        /// <param name="network">Whether the phone has a network when the app starts.</param>
        public PhoneSession(string dataFile = null, string serverPath = "", bool network = true)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = WeltevioServer.Server.Create(_url, dataFile);
            _server.StartAsync().Wait();
            Start(serverPath, network);
        }

        #endregion

        #region Properties

        /// <summary>A text of FieldsResource (menu names included) in the app's language.</summary>
        public static string Field(string key) => FieldsResource.ResourceManager.GetString(key, FieldsResource.Culture);

        /// <summary>The page in front (the side menu when it is shown).</summary>
        public Page Page => Platform.Run(() => Platform.ShownPages().Last());

        /// <summary>The message of the popup on the screen, null when none.</summary>
        public string Alert => (Platform.Dialog as AlertArguments)?.Message;

        /// <summary>The last second-factor code and new password the server sent by SMS.</summary>
        public string Code => LastSms(@"code (\d+)");

        public string NewPassword => LastSms(@"new password (\S+)");

        #endregion

        #region Methods

        /// <summary>
        /// Starts the app as a new process on this phone would: the menus the app caches for the
        /// process are gone, what the phone stored stays.
        /// </summary>
        public void Start(string serverPath = "", bool network = true)
        {
            foreach (var cache in new[] { "_publicMenuItems", "_userMenuItems" })
                typeof(MenuHelper).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Platform.Init(_dataFolder);
            Stubs.Phone.NetworkOn = network;
            Stubs.Phone.FingerprintAvailable = false;
            WeltevioStart.Start(_url + serverPath);
            Platform.WaitIdle();
        }

        /// <summary>Runs the commands on the screen and returns the last screen.</summary>
        public string Do(params string[] commands)
        {
            var screen = "";
            foreach (var command in commands)
                screen = Screen.Do(command);
            return screen;
        }

        /// <summary>Side menu, Login, username and password, Login; then the SMS code, unless told not to.</summary>
        public string SignIn(string username, string password, bool sendCode = true)
        {
            var screen = Do("menu", "tap " + FieldsResource.LoginTitle, "type EntryUsername " + username,
                "type EntryPassword " + password, "tap " + FieldsResource.Login);
            return sendCode ? Do("sms " + Code) : screen;
        }

        /// <summary>Signs out what the test signed in, so the next session starts as a new process.</summary>
        public void Dispose()
        {
            if (Global.Username != null)
                Platform.Run(() => Global.ClearCredential());
            Platform.WaitIdle();
            _server.StopAsync().Wait();
        }

        private static string LastSms(string pattern) =>
            Regex.Matches(_serverOutput.ToString(), pattern).Cast<Match>().Last().Groups[1].Value;

        #endregion
    }
}

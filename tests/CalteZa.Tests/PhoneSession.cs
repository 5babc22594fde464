using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalteZa.Models;
using CalteZa.ViewModel;
using CaltezaServer;
using FormsHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// StaticParameters and the platform are process-wide: the sessions must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalteZa.Tests
{
    /// <summary>
    /// The app as its user has it: the server stand-in on a free loopback port, a fresh phone with
    /// its own data folder, and the real App started by the phone's CalteZa start file. Commands go
    /// to the phone's text screen; what the phone shows outside the app (its maps, the audio, its
    /// prompts) is kept in Heard.
    /// </summary>
    internal sealed class PhoneSession : IDisposable
    {
        private readonly WebApplication _server;
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "calteza-tests", Path.GetRandomFileName());

        public PhoneSession()
        {
            _server = CaltezaServer.Server.Create("http://127.0.0.1:0");
            _server.StartAsync().Wait();
            Platform.Init(_dataFolder);
            Platform.Errors.Clear();
            // A new process: the app's statics start over (the log once the last app's pages have left).
            ExploreViewModel.istance = null;
            CaltezaStart.Start(Url);
            Platform.WaitIdle(20000);
            App.logUserAction = new LogUserAction();
            Stubs.Phone.Output += Heard.Enqueue;
            Screen.Render();
        }

        public string Url => _server.Urls.First();

        /// <summary>What the server keeps (to see what the app sent it).</summary>
        public Store Store => _server.Services.GetRequiredService<Store>();

        public ConcurrentQueue<string> Heard { get; } = new ConcurrentQueue<string>();

        /// <summary>Runs the commands on the screen and returns the last screen; a command the screen could not
        /// do, or an exception the app did not catch, fails the test.</summary>
        public string Do(params string[] commands)
        {
            var screen = "";
            foreach (var command in commands)
            {
                screen = Screen.Do(command);
                Assert.False(screen.StartsWith("! "), command + " -> " + screen);
                Assert.True(Platform.Errors.IsEmpty, string.Join("\n", Platform.Errors));
            }
            return screen;
        }

        /// <summary>Waits for the app's typing pause or the totems' next poll, then shows the screen.</summary>
        public string After(int ms) => Do("wait " + ms, "show");

        /// <summary>Signs in on the login form on the screen (the profile's or a page's overlay).</summary>
        public string SignIn(string user = "mario.rossi@example.it", string password = "calteza2027")
        {
            var email = Number(Do("show"), "entry \"Inserisci email\"");
            return Do("type " + email + " " + user, "type " + (email + 1) + " " + password, "tap Entra");
        }

        /// <summary>The number the screen gives the first element whose line starts with text.</summary>
        public static int Number(string screen, string text) =>
            int.Parse(Regex.Match(screen, @"\[(\d+)\] " + Regex.Escape(text)).Groups[1].Value);

        public void Dispose()
        {
            Stubs.Phone.Output -= Heard.Enqueue;
            _server.StopAsync().Wait();
            try { Directory.Delete(_dataFolder, true); } catch (IOException) { }
        }
    }
}

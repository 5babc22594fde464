// Stand-in for the phone's own state, shared by the package stand-ins below and set by the host
// (stubs/FormsHost): data folder, position, network, fingerprint sensor, and the events that the
// host's commands raise (push, scan, picked photo) or that the stand-ins hand to the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Stubs
{
    public static class Phone
    {
        /// <summary>Where the device keeps its files (secure storage, crash log, properties).</summary>
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "formshost");

        /// <summary>The phone's position; null while it has none.</summary>
        public static (double Latitude, double Longitude)? Position { get; set; } = (38.9098, 16.5877);

        /// <summary>False when the host switched the network off.</summary>
        public static bool NetworkOn { get; set; } = true;

        /// <summary>Whether the device has a fingerprint sensor.</summary>
        public static bool FingerprintAvailable { get; set; }

        /// <summary>Lines the device shows outside the app (an SMS, the maps app, a prompt).</summary>
        public static event Action<string> Output;

        public static void Show(string line) => Output?.Invoke(line);

        /// <summary>A question the device asks the user (the fingerprint prompt, a file picker).
        /// Completed by the host when the user answers.</summary>
        public static TaskCompletionSource<string> Pending { get; private set; }

        /// <summary>The text of the last question asked (shown while Pending is set).</summary>
        public static string Prompt { get; private set; }

        public static Task<string> Ask(string prompt)
        {
            Prompt = prompt;
            Pending = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Show(prompt);
            return Pending.Task;
        }

        public static bool Answer(string answer)
        {
            var pending = Pending;
            Pending = null;
            return pending != null && pending.TrySetResult(answer);
        }

        /// <summary>Raised when the host delivers a push notification.</summary>
        public static event Action<IDictionary<string, string>> PushReceived;

        public static void Push(IDictionary<string, string> data) => PushReceived?.Invoke(data);

        /// <summary>Raised when the host shows a code to the camera.</summary>
        public static event Action<string> Scanned;

        public static void Scan(string text) => Scanned?.Invoke(text);

        public static string DataFile(string name)
        {
            Directory.CreateDirectory(DataFolder);
            return Path.Combine(DataFolder, name);
        }
    }
}

// Stand-in for the Microsoft.AppCenter SDK (+ Analytics, Crashes, Push), which no registry serves
// for this target: Start turns Push on when it is among the services, SetUserId is accepted,
// Crashes.TrackError appends the error to crashes.log in the phone's data folder, and Push raises
// PushNotificationReceived when the host delivers a notification (Stubs.Phone.Push) once Push has
// been started.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            if (Array.IndexOf(services, typeof(Push.Push)) >= 0)
                Push.Push.Enable();
        }

        public static void SetUserId(string userId)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static readonly object _lock = new object();

        public static void TrackError(Exception exception)
        {
            lock (_lock)
                File.AppendAllText(Stubs.Phone.DataFile("crashes.log"), $"{DateTime.Now:o} {exception}{Environment.NewLine}");
        }
    }
}

namespace Microsoft.AppCenter.Push
{
    public class PushNotificationReceivedEventArgs : EventArgs
    {
        public IDictionary<string, string> CustomData { get; set; }
    }

    public static class Push
    {
        static bool _enabled;

        public static event EventHandler<PushNotificationReceivedEventArgs> PushNotificationReceived;

        internal static void Enable()
        {
            if (_enabled) return;
            _enabled = true;
            Stubs.Phone.PushReceived += data =>
                PushNotificationReceived?.Invoke(null, new PushNotificationReceivedEventArgs { CustomData = data });
        }
    }
}

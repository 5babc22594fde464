using CalteZa.Models;
using Xamarin.Forms;

namespace CalteZa
{
    /// <summary>
    /// The application: the state all pages share. The platform sets the screen size in pixels.
    /// </summary>
    public class App : Application
    {
        public static int ScreenWidth;
        public static int ScreenHeight;

        /// <summary>
        /// The usage log, sent in batches (LogUserAction.sendLog).
        /// </summary>
        public static LogUserAction logUserAction = new LogUserAction();

        /// <summary>
        /// The ids of the start and goal rooms of the indoor route being chosen.
        /// </summary>
        public static int source;
        public static int destination;

        public ApplicationModel applicationModel { get; } = new ApplicationModel();
    }
}

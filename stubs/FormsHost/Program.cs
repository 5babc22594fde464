// The phone stand-in: starts an app on the Xamarin.Forms platform stand-in and a text screen.
using System;
using System.IO;
using System.Text;

namespace FormsHost
{
    public static class Program
    {
        /// <summary>dotnet run --project stubs/FormsHost -- weltevio|calteza [--server URL] [--data DIR]</summary>
        public static int Main(string[] args)
        {
            string app = null, server = null, data = null;
            for (var i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--server": server = args[++i]; break;
                    case "--data": data = args[++i]; break;
                    default: app = args[i]; break;
                }
            Console.OutputEncoding = Encoding.UTF8;
            Console.InputEncoding = Encoding.UTF8;
            Stubs.Phone.Output += Screen.Hear;
            Platform.Init(Path.GetFullPath(data ?? Path.Combine(Path.GetTempPath(), "formshost", app ?? "")));
            if (!Start(app, server))
            {
                Console.Error.WriteLine("usage: FormsHost weltevio|calteza [--server URL] [--data DIR]");
                return 2;
            }
            return Screen.Loop(Console.In, Console.Out);
        }

        /// <summary>Each app's start file does what its Android head did, then Platform.Start(() => new App()).</summary>
        static bool Start(string app, string server)
        {
            switch (app)
            {
                case "weltevio": WeltevioStart.Start(server); return true;
                case "calteza": CaltezaStart.Start(server); return true;
                default: return false;
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalteZa.Models;
using CalteZa.Views;
using FormsHost;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Clustering;
using Xunit;

// StaticParameters and the platform are process-wide: the classes that point them at their own
// server must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalteZa.Tests
{
    /// <summary>
    /// The real App under the platform stand-in, against the server stand-in started in-process.
    /// </summary>
    public class AppStartTests
    {
        [Fact]
        public async Task Explore_tab_shows_the_servers_pins_at_start()
        {
            var server = CaltezaServer.Server.Create("http://127.0.0.1:0");
            await server.StartAsync();
            var phone = Path.Combine(Path.GetTempPath(), "calteza-tests", Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(phone);
                Platform.Init(phone);
                var app = (App)CaltezaStart.Start(server.Urls.First());
                Assert.True(Platform.WaitIdle(20000));
                var explore = Platform.Run(() => ((NavigationPage)((BaseTabbedPage)app.MainPage).Children[0]).CurrentPage);
                var map = Platform.Run(() => Find<ClusteredMap>(explore));

                // The map is not drawn yet, so the first load takes the app's default box: Catanzaro,
                // without Scolacium, the Lido and Squillace to the south and the two events there.
                Assert.Equal(11, map.Pins.Count(p => p.BindingContext is Poi));
                Assert.Equal(6, map.Pins.Count(p => p.BindingContext is EventOccurrence));
                Assert.Empty(Platform.Errors);
            }
            finally
            {
                await server.StopAsync();
                Directory.Delete(phone, true);
            }
        }

        private static T Find<T>(Element element) where T : Element
        {
            if (element is T found)
                return found;
            return ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(e => e != null);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.Views;
using FormsHost;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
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
        public async Task Explore_tab_shows_the_servers_pins_where_the_map_is_moved()
        {
            var server = CaltezaServer.Server.Create("http://127.0.0.1:0");
            await server.StartAsync();
            var phone = Path.Combine(Path.GetTempPath(), "calteza-tests", Guid.NewGuid().ToString("N"));
            try
            {
                var url = server.Urls.First();
                StaticParameters.BASE_URL = url;
                StaticParameters.PLAN_URL = url + "/plan?";
                StaticParameters.ITACA_BASE_URL = url;
                StaticParameters.RECOMMENDERSYSTEM = url + "/api/rs/get/";
                StaticParameters.NOMINATIM_URL = url + "/nominatim";
                StaticParameters.FIREBASE_URL = url + "/";
                Directory.CreateDirectory(phone);
                Platform.Init(phone);
                App.ScreenWidth = (int)Device.Info.ScaledScreenSize.Width;
                App.ScreenHeight = (int)Device.Info.ScaledScreenSize.Height;

                var app = (App)Platform.Start(() => new App());
                Assert.True(Platform.WaitIdle(20000));
                var explore = Platform.Run(() => ((NavigationPage)((BaseTabbedPage)app.MainPage).Children[0]).CurrentPage);
                var map = Platform.Run(() => Find<ClusteredMap>(explore));

                // The map opens north-west of Catanzaro (ExplorePage's start region); moved there by
                // hand it loads what the server has in the new region.
                Platform.Run(() => map.PanTo(MapSpan.FromCenterAndRadius(new Position(38.9098, 16.5877), Distance.FromKilometers(20))));
                Assert.True(Platform.WaitIdle(20000));

                Assert.Equal(14, map.Pins.Count(p => p.BindingContext is Poi));
                Assert.Equal(8, map.Pins.Count(p => p.BindingContext is EventOccurrence));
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

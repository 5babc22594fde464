using System.Globalization;
using System.IO;
using System.Linq;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response;
using FormsHost;
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell;
using Weltevio.Xamarin.Shell.Desktop;
using Xunit;

// The app keeps its state in statics (MessagingCenter, Global, the one platform): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Weltevio.Tests
{
    /// <summary>
    /// The desktop's menu: localized titles in the app's start culture, ordered, nine
    /// tiles a page.
    /// </summary>
    public class MenuHelperTests
    {
        [Fact]
        public void Menu_items_are_localized_ordered_and_paged_by_nine()
        {
            Platform.Init(Path.Combine(Path.GetTempPath(), "weltevio-tests", Path.GetRandomFileName()));
            // No server here: the desktop's own menu call fails at once instead of reaching one.
            Stubs.Phone.NetworkOn = false;
            Platform.Start(() => new App());

            var names = new[] { "News", "Golzar", "Facility", "Issue", "Hospital" };
            var items = Enumerable.Range(0, 20)
                .Select(i => new MenuItemDTO { Name = names[i % names.Length], Sequence = 20 - i })
                .ToList();

            var pages = Platform.Run(() => MenuHelper.WrapMenuItemsIntoPages(new MenuItemResponse { MenuItems = items }));

            Assert.Equal(3, pages.Count);
            Assert.NotNull(pages[1].Item9);
            Assert.NotNull(pages[2].Item2);
            Assert.Null(pages[2].Item3);
            var first = pages[0].Item1;
            Assert.Equal(1, first.Sequence);
            Assert.Equal(FieldsResource.ResourceManager.GetString(first.Name, new CultureInfo("fa-IR")), first.Title);
            Assert.NotEqual(FieldsResource.ResourceManager.GetString(first.Name, CultureInfo.InvariantCulture), first.Title);
        }
    }
}

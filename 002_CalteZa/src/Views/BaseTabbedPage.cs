/*
 * Builds the app's main four-tab shell: Explore, Bag, Profile and QR-Code, each wrapped in its own
 * NavigationPage so every tab keeps a separate stack. On Android the tab bar sits at the bottom
 * and swiping between tabs is off. When the selected tab changes, Bag and User pages get a
 * customOnAppearing call.
 */
using CalteZa.Models;
using CalteZa.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace CalteZa.Views
{
    public class BaseTabbedPage : Xamarin.Forms.TabbedPage
    {
        public StackLayout boxLoading;
        AbsoluteLayout absoluteLayout;
        public Page explorePage;
        Page bagPage, userPage, qrCode;

        /// <summary>
        /// type and id are passed through to ExplorePage only; the other tabs do not receive them.
        /// </summary>
        public BaseTabbedPage(CaltezaType type=CaltezaType.EVENT, int id = 0)
        {
            
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false);

            explorePage = new NavigationPage(new ExplorePage(type, id)) {Title=AppResources.EXPLORE, IconImageSource = "pin.png" };
            bagPage = new NavigationPage(new BagPage()) { Title = AppResources.BAG, IconImageSource = "minibag.png" };
            userPage = new NavigationPage(new UserPage()) { Title = AppResources.PROFILE, IconImageSource = "profile.png" };
            qrCode = new NavigationPage(new ScannerPage()) { Title = "QR-Code", IconImageSource = "miniqrcode.png" };
                      

            this.Children.Add(explorePage);
            this.Children.Add(bagPage);
            this.Children.Add(userPage);
            this.Children.Add(qrCode);


        }

        internal void SwitchToTab(int v)
        {
            // Selects the first tab, Explore.
            CurrentPage = Children[0];
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // The cast holds because every child added in the constructor is a NavigationPage.
            // customOnAppearing runs only if the tab's top page is a BagPage or UserPage, not when
            // another page has been pushed above it.
            NavigationPage page = (NavigationPage)CurrentPage;
            if(page.CurrentPage is BagPage)
            {
                ((BagPage)page.CurrentPage).customOnAppearing();
            }          
            if(page.CurrentPage is UserPage)
            {
                ((UserPage)page.CurrentPage).customOnAppearing();
            }
        }
    }
}

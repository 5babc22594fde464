/*
 * Builds the desktop shell page by hiding the outer navigation bar and back button, placing a
 * master menu beside a detail page inside a colored navigation stack, and then registering itself
 * with the shell's desktop manager.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesktopPage : MasterDetailPage
    {
        public DesktopPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this,false);
            NavigationPage.SetHasBackButton(this,false);
           
            Master = new DesktopMasterPage();
         
            
            Detail = new NavigationPage(new DesktopDetailPage())
                     {
                     BarBackgroundColor =Color.FromHex("2f405e"),     // background color
                            BarTextColor = Color.White       // text color
                     };
            // This call comes last, so the manager receives the page with Master and Detail
            // already set.
            ShellService.DesktopManager.SetMasterDetailPage(this);
            
        }
        
        
    }
}

/*
 * Page that sets a single placeholder label as its main layout and then calls setPageContent with
 * "loading".
 */
namespace CalteZa.Views
{
    public class UserProfilePage:BasePage
    {
        public UserProfilePage()
        {
            this.mainLayout = new Xamarin.Forms.StackLayout {
                Children = {
                    new Xamarin.Forms.Label { Text = "Hello ContentPage" }
                }
            };
            this.setPageContent("loading");
        }
    }
}

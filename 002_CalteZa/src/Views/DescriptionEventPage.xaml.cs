/*
 * Shows an event title and description on a padded, scrollable page. The caller builds the two
 * labels, and this page only arranges them and copies the title text into the page title.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalteZa.Views
{
    public class DescriptionEventPage : Xamarin.Forms.ContentPage
    {

        private AbsoluteLayout mainAbsoluteLayout;
        private ScrollView scrollView;
        private StackLayout mainStackLayout;
        

        /// <summary>
        /// The label instances passed in are added as they are, so any styling or bindings the
        /// caller set on them come along. Title reads title.Text once, so later text changes do not
        /// reach the page title.
        /// </summary>
        public DescriptionEventPage(Label title, Label description)
        {
            Title = title.Text;
            mainAbsoluteLayout = new AbsoluteLayout();
            scrollView = new ScrollView();
            mainStackLayout = new StackLayout()
            {
                Padding = new Thickness(20),

            };
            
            mainStackLayout.Children.Add(title);
            mainStackLayout.Children.Add(description);
            scrollView.Content = mainStackLayout;


            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            mainAbsoluteLayout.Children.Add(scrollView);

            Content = mainAbsoluteLayout;
        }
    }
}

/*
 * Shows the title and description of a structure view model on a scrollable page. The two labels
 * get their text through bindings to the view model's title and description properties. The scroll
 * view fills an AbsoluteLayout that becomes the page content.
 */
using CalteZa.Models;
using CalteZa.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalteZa.Views
{
    public class DescriptionPage : Xamarin.Forms.ContentPage
    {

        private AbsoluteLayout mainAbsoluteLayout;
        private ScrollView scrollView;
        private StackLayout mainStackLayout;

        public DescriptionPage(StructureBaseViewModel viewModel)
        {

            mainAbsoluteLayout = new AbsoluteLayout();
            // BindingContext is set on the page first; each label inherits it once it joins the
            // page's tree, and only then do its bindings resolve.
            BindingContext = viewModel;

            scrollView = new ScrollView();
            mainStackLayout = new StackLayout()
            {
                Padding = new Thickness(20),

            };

            var titleLabel = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 16,
            };
            var descriptionLabel = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                FontSize = 13,
            };
            // The paths "title" and "description" must match the view model's property names
            // exactly; a path that does not resolve leaves the label empty.
            titleLabel.SetBinding(Label.TextProperty, "title");
            descriptionLabel.SetBinding(Label.TextProperty, "description");
            mainStackLayout.Children.Add(titleLabel);
            mainStackLayout.Children.Add(descriptionLabel);

            // The labels get their context only once the page holds them, so the page title is a
            // one-time copy of the view model's title. Later changes to title do not update it.
            Title = viewModel.title;
            scrollView.Content = mainStackLayout;


            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            mainAbsoluteLayout.Children.Add(scrollView);

            Content = mainAbsoluteLayout;
        }
    }
}

/*
 * Builds a read-only page for one review taken from the given view model. The page shows the
 * reviewer's avatar and name stacked in the left column of a one-row grid, the star rating in the
 * right column, and the review text below. Everything sits inside a scroll view that fills an
 * absolute layout. Every shown value comes from a binding on a "review" path resolved against the
 * view model set as the binding context.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using CalteZa.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalteZa.Views
{
    public class ExtendedReviewPage : ContentPage
    {

        AbsoluteLayout mainAbsoluteLayout;
        ScrollView scrollView;

        StackLayout mainStackLayout;


        public ExtendedReviewPage(ReviewViewModel viewModel)
        {

            mainAbsoluteLayout = new AbsoluteLayout();

            BindingContext = viewModel;

            scrollView = new ScrollView();

            mainStackLayout = new StackLayout()
            {
                Padding = 20,
            };

            // userinfo

            StackLayout mainUserLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand

            };


            var userLayout = new Grid();

            // The row height and the first column width both use 15% of the screen height, so the
            // user cell is square: a screen height of 800 gives a 120 by 120 cell, enough for the
            // 66-unit avatar plus the name.
            userLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });

            userLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
            userLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            CircleImage image = new CircleImage
            {
                BorderColor = Color.White,
                BorderThickness = 3,
                HeightRequest = 66,
                WidthRequest = 66,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

            };
            image.SetBinding(Image.SourceProperty, "review.user.avatar.path");

            Label nameLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["Primary"],
                Text = "NESSUN NOME",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12,
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold")
            };

            nameLabel.SetBinding(Label.TextProperty, "review.user.fullName");

            mainUserLayout.Children.Add(image);
            mainUserLayout.Children.Add(nameLabel);

            userLayout.Children.Add(mainUserLayout, 0, 0);


            Label contentLabel = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                FontSize = 16,
            };

            ValutationGrid valutationGrid =new ValutationGrid();

            valutationGrid.SetBinding(ValutationGrid.ValutationProperty, "review.feedback");


            // The rating takes the star-sized column beside the user cell, in the same single row.
            userLayout.Children.Add(valutationGrid,1,0);

            contentLabel.SetBinding(Label.TextProperty, "review.content");

            mainStackLayout.Children.Add(userLayout);
            mainStackLayout.Children.Add(contentLabel);





            // Wrapping the stack in the scroll view lets long review text scroll instead of being
            // cut off.
            scrollView.Content = mainStackLayout;

            // inserimento scrollView
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            // With all flags proportional, the rectangle (0, 0, 1, 1) makes the scroll view cover
            // the whole page at any screen size.
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            mainAbsoluteLayout.Children.Add(scrollView);


            Content = mainAbsoluteLayout;

        }



    }
}

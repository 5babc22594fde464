/*
 * Creates the cell template for a list of reviews. Each cell puts the author's circular avatar and
 * name on the left and, on the right, a rating row above the short review text, all inside a
 * rounded frame on a white strip. Every call of the factory builds new views and binds them to the
 * review's user.avatar.path, user.fullName, short_content and feedback properties.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using CalteZa.Models;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class ReviewDataTemplate
    {
        BasePage page;
        public ReviewDataTemplate(BasePage page)
        {
            this.page = page;
        }


        //Template function for the Collection View of the reviews
        public DataTemplate getReviewDataTemplate()
        {
            // The factory runs once per cell, so each review gets its own views.
            return new DataTemplate(() => {

                StackLayout strFrame = new StackLayout { BackgroundColor = (Color)App.Current.Resources["White"], Padding = new Thickness(10) };
                Frame valutationFrame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    CornerRadius = 5,
                    Padding = 5,
                };

                Grid mGrid = new Grid { BackgroundColor = Color.White };
                // One row of height App.ScreenHeight * 0.15 and a first column of the same width
                // make the user area square, 135 by 135 on a 900-high screen; the star column
                // takes the rest.
                mGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Grid valuationGrid = new Grid { };

                // Rating above, weighted 0.3, and message below, weighted 0.7; placement follows
                // the row index, so the message being added before the rating does not change the
                // order.
                valuationGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
                valuationGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });

                // StartAndExpand keeps short text at the top of its row; the placeholder shows
                // until the binding resolves.
                Label message = new Label { TextColor = (Color)App.Current.Resources["Primary"], Text = "NESSUN CONTENUTO", VerticalOptions = LayoutOptions.StartAndExpand};

                valuationGrid.Children.Add(message, 0, 1);

                ValutationGrid valutationT = new ValutationGrid();

                valuationGrid.Children.Add(valutationT, 0, 0);



                // Children are positional, avatar at index 0 and name at index 1; the casts below
                // depend on this order, so inserting a child before them breaks them.
                StackLayout userDetails = new StackLayout

                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                        {
                            new CircleImage
                            {
                                BorderColor = Color.White,
                                BorderThickness = 3,
                                HeightRequest = 66,
                                WidthRequest = 66,
                                Aspect = Aspect.AspectFill,
                                HorizontalOptions = LayoutOptions.CenterAndExpand

                            },
                            new Label
                            {
                                TextColor = (Color)App.Current.Resources["Primary"],
                                Text = "NESSUN NOME",
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                FontSize = 12,
                                FontFamily = Helper.FindResource("OpenSansSemiBold"),
                            },

                        }
                };

                mGrid.Children.Add(userDetails, 0, 0);
                mGrid.Children.Add(valuationGrid, 1, 0);


                // The path walks nested properties of the review: its user, then the avatar, then
                // its path.
                CircleImage userImage = (CircleImage)userDetails.Children[0];
                userImage.SetBinding(Image.SourceProperty, "user.avatar.path");


                Label userName = (Label)userDetails.Children[1];
                userName.SetBinding(Label.TextProperty, "user.fullName");

                message.SetBinding(Label.TextProperty, "short_content");

                // Feeds the review's feedback into the custom bindable property of ValutationGrid,
                // which draws the rating.
                valutationT.SetBinding(ValutationGrid.ValutationProperty, "feedback");
                valutationFrame.Content = mGrid;

                strFrame.Children.Add(valutationFrame);

                return new ViewCell
                {
                    View = strFrame
                };

            });
        }
    }
}

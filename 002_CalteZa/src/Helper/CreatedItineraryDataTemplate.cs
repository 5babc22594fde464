/*
 * Builds the list cell for itineraries shown on the bag page, with the same layout as the bag item
 * cell: a quarter-screen image column, three labels and a two-button row. The labels bind to an
 * Itinerary's alias, checkin and checkout values, and both buttons carry the whole Itinerary as
 * CommandParameter. The click handlers read it back from the sender. They then either open
 * ItineraryPage through the stored page or ask that page, cast to BagPage, to delete the
 * itinerary.
 */
using System;
using FFImageLoading.Forms;
using CalteZa.Models;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class CreatedItineraryDataTemplate
    {
        /// <summary>
        /// Held for every cell; openItem navigates from it and deleteItem needs it to be a BagPage.
        /// </summary>
        BasePage page;

        public CreatedItineraryDataTemplate(BasePage page)
        {
            this.page = page;
        }

        public DataTemplate getCreatedItineraryDataTemplate()
        {

            // Runs once for each cell the list makes, so each cell gets its own controls while the
            // click handlers stay on this instance.
            return new DataTemplate(() =>
            {
                StackLayout cellLayout = new StackLayout { BackgroundColor = (Color)Application.Current.Resources["White"], Padding = new Thickness(10) };

                Frame frame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 10,
                    Padding = new Thickness(5),
                    BorderColor = (Color)Application.Current.Resources["Primary"]
                };

                Grid grid = new Grid();
                // Absolute width of 0.25 × App.ScreenWidth, e.g. 360 gives 90; the second column
                // takes the width of its content.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth * 0.25f, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                Grid mainGrid = new Grid();
                // Star heights 0.2, 0.2, 0.2 and 0.4 split 200 units into 40, 40, 40 and 80, so
                // the button row is twice as tall as a label row.
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });

                AbsoluteLayout absoluteLayout = new AbsoluteLayout();
                Frame imageFrame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 5,
                    Padding = new Thickness(3),
                    Content = new CachedImage
                    {
                        LoadingPlaceholder = "loading.gif",
                        Aspect = Aspect.AspectFit,
                        Source = "pins.png"
                    }
                };

                // Proportional bounds with all flags stretch the image frame over the whole
                // absolute layout.
                AbsoluteLayout.SetLayoutBounds(imageFrame, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(imageFrame, AbsoluteLayoutFlags.All);
                absoluteLayout.Children.Add(imageFrame);

                grid.Children.Add(absoluteLayout, 0, 0);
                grid.Children.Add(mainGrid, 1, 0);

                Label nameLabel = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "NAME", VerticalOptions = LayoutOptions.CenterAndExpand };
                // Binds alias rather than name, since the bound item is an Itinerary; checkin and
                // checkout below fill the two date rows.
                nameLabel.SetBinding(Label.TextProperty, "alias");


                mainGrid.Children.Add(nameLabel, 0, 0);

                Label startLabel = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "DATE_START", VerticalOptions = LayoutOptions.CenterAndExpand };
                startLabel.SetBinding(Label.TextProperty, "checkin");

                mainGrid.Children.Add(startLabel, 0, 1);

                Label endLabel = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "DATE_END", VerticalOptions = LayoutOptions.CenterAndExpand };
                endLabel.SetBinding(Label.TextProperty, "checkout");

                mainGrid.Children.Add(endLabel, 0, 2);

                Grid buttonGrid = new Grid();
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

                Button deleteButton = new Button { FontFamily = Helper.FindResource("FontAwesomeSolid"), TextColor = (Color)Application.Current.Resources["AppBlue"], BackgroundColor = Color.White };
                // "." makes the parameter the whole Itinerary, which both handlers cast back.
                deleteButton.SetBinding(Button.CommandParameterProperty, ".");
                deleteButton.Clicked += deleteItem;
                deleteButton.Text = "\uf2ed";
                buttonGrid.Children.Add(deleteButton, 0, 0);

                Button openButton = new Button { FontFamily = Helper.FindResource("FontAwesomeSolid"), TextColor = (Color)Application.Current.Resources["AppBlue"], BackgroundColor = Color.White };
                openButton.SetBinding(Button.CommandParameterProperty, ".");
                openButton.Clicked += openItem;
                openButton.Text = "\uf129";
                buttonGrid.Children.Add(openButton, 1, 0);

                mainGrid.Children.Add(buttonGrid, 0, 3);

                frame.Content = grid;
                cellLayout.Children.Add(frame);

                return new ViewCell { View = cellLayout };


            });
        }

        /// <summary>
        /// A null parameter opens nothing; otherwise ItineraryPage gets the id and null as its
        /// second argument, where the bag item version passes its BagItem.
        /// </summary>
        void openItem(object sender, EventArgs e)
        {
            Itinerary item = (Itinerary)((Button)sender).CommandParameter;
            if (item != null)
            {

                page.NavigateTo(new ItineraryPage(item.id,null));
            }
        }

        /// <summary>
        /// Sends the id and alias to the page's deleteItinerary; a page that is not a BagPage makes
        /// the cast throw InvalidCastException.
        /// </summary>
        void deleteItem(object sender, EventArgs e)
        {
            //RIMUOVE DALLA LISTA
            Itinerary item = (Itinerary)((Button)sender).CommandParameter;

            ((BagPage)page).deleteItinerary(item.id, item.alias);
        }
    }
}

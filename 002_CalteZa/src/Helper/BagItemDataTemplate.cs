/*
 * Builds the list cell for bag entries and routes its two buttons back to the page the template
 * was built for. The DataTemplate factory makes a fresh ViewCell tree for each cell: a
 * quarter-screen image column beside a grid holding the name, start and end labels and a button
 * row. Both buttons bind their CommandParameter to the whole bound item, so the click handlers
 * read the BagItem back from the sender. They then either navigate from the stored page or ask it,
 * as a BagPage, to delete the entry.
 */
using System;
using FFImageLoading.Forms;
using CalteZa.Models;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class BagItemDataTemplate
    {
        /// <summary>
        /// Shared by every cell the template creates; used for navigation and, cast to BagPage, for
        /// deletion.
        /// </summary>
        BasePage page;

        public BagItemDataTemplate(BasePage page)
        {
            this.page = page;
        }

        public DataTemplate getBagItemDataTemplate()
        {

            // The factory runs once per cell the list creates, so every control below is new for
            // each cell while the click handlers stay on this one instance.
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
                // Fixed width of a quarter of App.ScreenWidth, e.g. 400 gives 100; the second
                // column sizes to its content.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth * 0.25f, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                Grid mainGrid = new Grid();
                // Star rows split the height 0.2:0.2:0.2:0.4, so 100 units gives 20, 20, 20 and
                // 40, the last row holding the buttons.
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

                // Proportional bounds (0,0,1,1) with all flags make the image frame fill the whole
                // absolute layout.
                AbsoluteLayout.SetLayoutBounds(imageFrame, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(imageFrame, AbsoluteLayoutFlags.All);
                absoluteLayout.Children.Add(imageFrame);

                grid.Children.Add(absoluteLayout, 0, 0);
                grid.Children.Add(mainGrid, 1, 0);

                Label nameLabel = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "NAME", VerticalOptions = LayoutOptions.CenterAndExpand };
                nameLabel.SetBinding(Label.TextProperty, "name");


                mainGrid.Children.Add(nameLabel, 0, 0);

                Label startLabel = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "DATE_START", VerticalOptions = LayoutOptions.CenterAndExpand };
                startLabel.SetBinding(Label.TextProperty, "startString");

                mainGrid.Children.Add(startLabel, 0, 1);

                Label endLabel = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "DATE_END", VerticalOptions = LayoutOptions.CenterAndExpand };
                endLabel.SetBinding(Label.TextProperty, "endString");

                mainGrid.Children.Add(endLabel, 0, 2);

                Grid buttonGrid = new Grid();
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

                Button deleteButton = new Button { FontFamily = Helper.FindResource("FontAwesomeSolid"), TextColor = (Color)Application.Current.Resources["AppBlue"], BackgroundColor = Color.White };
                // "." binds the whole BagItem as the parameter, which deleteItem and openItem cast
                // back.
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
        /// An item with an itinerary opens ItineraryPage, and that takes precedence over tour_plan;
        /// an item with neither does nothing. The BagItem itself is passed to the new page along
        /// with the id.
        /// </summary>
        void openItem(object sender, EventArgs e)
        {
            BagItem item = (BagItem)((Button)sender).CommandParameter;
            if (item.itinerary != null)
            {

                page.NavigateTo(new ItineraryPage(item.itinerary.id, item));
            }
            else if (item.tour_plan != null)
            {

                page.NavigateTo(new TourplanPage(item.tour_plan.id, item));
            }
        }

        /// <summary>
        /// Works only when the page given to the constructor is a BagPage; any other page makes the
        /// cast throw InvalidCastException. The item's id and name go to the page's deleteItem.
        /// </summary>
        void deleteItem(object sender, EventArgs e)
        {
            //RIMUOVE DALLA LISTA
            BagItem item = (BagItem)((Button)sender).CommandParameter;

            ((BagPage)page).deleteItem(item.id, item.name);
        }
    }
}

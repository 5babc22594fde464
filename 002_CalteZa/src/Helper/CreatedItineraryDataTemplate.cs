using System;
using FFImageLoading.Forms;
using CalteZa.Models;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    /// <summary>
    /// Same cell layout as the bag template, but the rows are Itinerary objects showing alias,
    /// checkin and checkout.
    /// </summary>
    public class CreatedItineraryDataTemplate
    {
        BasePage page;

        public CreatedItineraryDataTemplate(BasePage page)
        {
            this.page = page;
        }

        public DataTemplate getCreatedItineraryDataTemplate()
        {

            return new DataTemplate(() =>
            {
                var grid2 = new Grid();
                StackLayout stack1 = new StackLayout { BackgroundColor = (Color)Application.Current.Resources["White"], Padding = new Thickness(10) };

                Frame frame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 10,
                    Padding = new Thickness(5),
                    BorderColor = (Color)Application.Current.Resources["Primary"]
                };

                Grid grid = new Grid();
                // Fixed image column at a quarter of screen width; the other column sizes to its
                // text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenWidth * 0.25f, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                Grid mainGrid = new Grid();
                // Rows split 0.2/0.2/0.2/0.4, with the last, larger row holding the two buttons.
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });

                AbsoluteLayout absoluteLayout = new AbsoluteLayout();
                Frame frame1 = new Frame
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

                // Stretches the image frame over the full absolute layout using proportional
                // bounds.
                AbsoluteLayout.SetLayoutBounds(frame1, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(frame1, AbsoluteLayoutFlags.All);
                absoluteLayout.Children.Add(frame1);

                grid.Children.Add(absoluteLayout, 0, 0);
                grid.Children.Add(mainGrid, 1, 0);

                Label label = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "NAME", VerticalOptions = LayoutOptions.CenterAndExpand };
                label.SetBinding(Label.TextProperty, "alias");


                mainGrid.Children.Add(label, 0, 0);

                Label label1 = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "DATE_START", VerticalOptions = LayoutOptions.CenterAndExpand };
                label1.SetBinding(Label.TextProperty, "checkin");

                mainGrid.Children.Add(label1, 0, 1);

                Label label2 = new Label { TextColor = (Color)Application.Current.Resources["Primary"], Text = "DATE_END", VerticalOptions = LayoutOptions.CenterAndExpand };
                label2.SetBinding(Label.TextProperty, "checkout");

                mainGrid.Children.Add(label2, 0, 2);

                Grid buttonGrid = new Grid();
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

                Button button = new Button { FontFamily = Helper.FindResource("FontAwesomeSolid"), TextColor = (Color)Application.Current.Resources["AppBlue"], BackgroundColor = Color.White };
                // The whole Itinerary becomes the CommandParameter that openItem and deleteItem
                // cast back.
                button.SetBinding(Button.CommandParameterProperty, ".");
                button.Clicked += deleteItem;
                button.Text = "\uf2ed";
                buttonGrid.Children.Add(button, 0, 0);

                Button button2 = new Button { FontFamily = Helper.FindResource("FontAwesomeSolid"), TextColor = (Color)Application.Current.Resources["AppBlue"], BackgroundColor = Color.White };
                button2.SetBinding(Button.CommandParameterProperty, ".");
                button2.Clicked += openItem;
                button2.Text = "\uf129";
                buttonGrid.Children.Add(button2, 1, 0);

                mainGrid.Children.Add(buttonGrid, 0, 3);

                frame.Content = grid;
                stack1.Children.Add(frame);

                return new ViewCell { View = stack1 };


            });
        }

        void openItem(object sender, EventArgs e)
        {
            Itinerary item = (Itinerary)((Button)sender).CommandParameter;
            if (item != null)
            {

                // No BagItem goes with it, so ItineraryPage is opened with null for that argument.
                page.NavigateTo(new ItineraryPage(item.id,null));
            }
        }

        /// <summary>
        /// Throws if the item is null or the page is not a BagPage.
        /// </summary>
        void deleteItem(object sender, EventArgs e)
        {
            //RIMUOVE DALLA LISTA
            Itinerary item = (Itinerary)((Button)sender).CommandParameter;

            ((BagPage)page).deleteItinerary(item.id, item.alias);
        }
    }
}

/*
 * Builds list cells for the visits of places, each showing an image, the place name, time and
 * waiting and visitor texts, a coloured marker and a "Visit" button. The button opens the place's
 * page through the BasePage given to the constructor. The marker colour is read when each cell is
 * created, so setAsItineraryStep has to be called before the list builds its cells.
 */
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using CalteZa.Models;
using CalteZa.Views;
using System;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class VisitDataTemplate
    {
        private BasePage page;
        /// <summary>
        /// Only cells built after setAsItineraryStep get the green marker, and nothing sets this
        /// flag back to false.
        /// </summary>
        private bool isItineraryStep;
        public VisitDataTemplate(BasePage page)
        {
            this.page = page;
        }
        public void setAsItineraryStep()
        {
            isItineraryStep = true;
        }

        public DataTemplate getVisitDataTemplate()
        {
            // Runs once for each cell, so every created cell has its own controls wired to the
            // shared openPoiPage handler.
            return new DataTemplate(() =>
            {

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = 6
                };

                // The visited_image binding below replaces this source once the cell has a binding
                // context: a visited stop shows its mark.
                var image = new CachedImage
                {
                    Source = new UriImageSource { Uri = new Uri("http://www.google.com/images/srpr/logo11w.png") },
                    Aspect = Aspect.Fill,
                    WidthRequest = 50,
                    HeightRequest = 50
                };
                image.SetBinding(CachedImage.SourceProperty, "visited_image");

                var name = new Label { TextColor = Color.Black };
                name.SetBinding(Label.TextProperty, "poi.extraData.name");

                var time = new Label { TextColor = Color.Black };
                time.SetBinding(Label.TextProperty, "startend");

                var wait = new Label { TextColor = Color.Black };
                wait.SetBinding(Label.TextProperty, "waitTime");

                var visitor = new Label { TextColor = Color.Black};
                visitor.SetBinding(Label.TextProperty, "visitors");

                // The marker is green from the "SaclayGreen" resource for itinerary steps and
                // orange from the "Orange" resource otherwise.
                var indicatorColor = new BoxView
                {
                    Color = this.isItineraryStep == true? (Color)Application.Current.Resources["SaclayGreen"] : (Color)Application.Current.Resources["Orange"],
                    HeightRequest = 15,
                    WidthRequest = 15,
                    CornerRadius = 2,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // The marker shows only when the item's auftrag property gives true.
                indicatorColor.SetBinding(BoxView.IsVisibleProperty, "auftrag");

                // The caption is localized once, when the cell is built, so it does not follow a
                // language change in cells that already exist.
                Button go = new Button
                {
                    Text = Strings.getLocalizedString("Visit"),
                    BackgroundColor = (Color)Application.Current.Resources["White"],
                    TextColor = (Color)Application.Current.Resources["SaclayGreen"],
                    BorderColor = (Color)Application.Current.Resources["SaclayGreen"],
                    BorderRadius = 10,
                    BorderWidth = 1,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The first colour applies to the light theme and the second to the dark theme. In
                // dark mode the button is DarkGray5 with a white border, and the text stays
                // SaclayGreen in both themes.
                go.SetAppThemeColor(Button.BackgroundColorProperty, 
                    (Color)Application.Current.Resources["White"],
                    (Color)Application.Current.Resources["DarkGray5"]);
                go.SetAppThemeColor(Button.TextColorProperty,
                    (Color)Application.Current.Resources["SaclayGreen"],
                    (Color)Application.Current.Resources["SaclayGreen"]);
                go.SetAppThemeColor(Button.BorderColorProperty,
                    (Color)Application.Current.Resources["SaclayGreen"],
                    (Color)Application.Current.Resources["White"]);
                // The place's id travels in CommandParameter. openPoiPage unboxes it to int.
                go.SetBinding(Button.CommandParameterProperty, "poi.extraData.id");
                // A Clicked handler is used instead of a Command, so CommandParameter only carries
                // the id.
                go.Clicked += openPoiPage;

                var labelLayout = new StackLayout
                {
                    Children = { name, time, wait, visitor },
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var buttonLayout = new StackLayout
                {
                    Children = { go },
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                // The frame holds the image, the texts, the button and the marker in one
                // horizontal row with a light background.
                stackLayout.Children.Add(
                    new Frame
                    {
                        BorderColor = (Color)Application.Current.Resources["White"],
                        Padding = 12,
                        CornerRadius = 12,
                        BackgroundColor = (Color)Application.Current.Resources["White2"],
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = {image, labelLayout, buttonLayout, indicatorColor}
                        }
                    });
                return new ViewCell
                {
                    View = stackLayout
                };

            });
        }

        private void openPoiPage(object sender, EventArgs e)
        {
            Button button = (Button)sender;

            // Unboxing to int throws InvalidCastException if the bound id is not a boxed int, such
            // as a long or a string, and NullReferenceException if it is null. The page opens with
            // CaltezaType.POI.
            page.NavigateTo(new PoiEventPage((int)button.CommandParameter, CaltezaType.POI));
        }
    }
}

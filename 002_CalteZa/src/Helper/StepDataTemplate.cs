/*
 * Supplies the cell template for the steps of an itinerary day, where each item is either a Poi or
 * an Event. A cell shows the step's picture, name, type icon and visited image, each bound to the
 * item, plus a DETTAGLI button whose command parameter is the item itself. A click goes to
 * openPoiPage, which picks the kind from the item's runtime type and asks the page given to the
 * constructor to navigate to the matching PoiEventPage.
 */
using System;
using FFImageLoading.Forms;
using CalteZa.Models;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class StepDataTemplate
    {
        /// <summary>
        /// Used by openPoiPage to navigate, so it has to be set before any details button is
        /// clicked.
        /// </summary>
        BasePage page;
        public StepDataTemplate(BasePage page)
        {
            this.page = page;
        }

        //Template for the Collection View of the itinerary step
        public DataTemplate getPoiEventDataTemplate()
        {
            // The cells come from createStepCell below.
            return new DataTemplate(createStepCell);
        }

        /// <summary>
        /// One step of a day: its picture, name and type icon, the visited mark and a button that
        /// opens its detail.
        /// </summary>
        private ViewCell createStepCell()
        {
            Grid grid = new Grid { ColumnSpacing = 10 };
            // Row height and first column width are both App.ScreenHeight * 0.12, giving a square
            // picture, 96 by 96 on an 800-high screen; the star column takes the free width and
            // the Auto column fits the visited image and button.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.ScreenHeight * 0.12, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenHeight * 0.12, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            CachedImage image = new CachedImage
            {
                LoadingPlaceholder = "loading.gif",
                Aspect = Aspect.AspectFill
            };
            image.SetBinding(CachedImage.SourceProperty, "Icon.path");

            Label name = new Label
            {
                FontFamily = Helper.FindResource("OpenSansSemiBold"),
                TextColor = (Color)Application.Current.Resources["Primary"],
                VerticalOptions = LayoutOptions.Center
            };
            name.SetBinding(Label.TextProperty, "name");

            // LayoutHelper.labelIcon builds the label; its empty text is replaced by the item's
            // iconType binding, so the glyph shown depends on the item.
            Label icon = LayoutHelper.labelIcon("", 20, "AppBlue", "CaltezaFont");
            icon.SetBinding(Label.TextProperty, "iconType");

            Image visited = new Image { WidthRequest = 30, HeightRequest = 30 };
            visited.SetBinding(Image.SourceProperty, "visited_image");

            Button details = new Button
            {
                Text = "DETTAGLI",
                TextColor = (Color)Application.Current.Resources["AppBlue"],
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            // "." binds the parameter to the whole item, which openPoiPage reads back to decide
            // what to open.
            details.SetBinding(Button.CommandParameterProperty, ".");
            // Each new cell subscribes its own button, so one handler runs per click whatever cell
            // it came from.
            details.Clicked += openPoiPage;

            grid.Children.Add(image, 0, 0);
            // Name and type icon stack in the middle column; the visited image and button sit side
            // by side in the Auto column.
            grid.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.Center, Children = { name, icon } }, 1, 0);
            grid.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { visited, details } }, 2, 0);

            Frame frame = new Frame
            {
                CornerRadius = 10,
                Padding = new Thickness(5),
                HasShadow = false,
                BorderColor = (Color)Application.Current.Resources["Primary"],
                Content = grid
            };

            return new ViewCell { View = new StackLayout { Padding = new Thickness(10, 5), Children = { frame } } };
        }

        private void openPoiPage(object sender, EventArgs e)
        {
            // The details button is the only subscriber to this handler, so the sender cast holds.
            Button b = (Button)sender;
            // Exact runtime type check: any item whose type is not exactly Poi is cast to Event,
            // and an item of a third type would throw InvalidCastException.
            if (b.CommandParameter.GetType() == typeof(Poi))
            {
                Poi p = (Poi)b.CommandParameter;
                // The new page receives the id and the kind, which together identify what it
                // loads.
                page.NavigateTo(new PoiEventPage(p.id, CaltezaType.POI));
            }
            else
            {
                Event p = (Event)b.CommandParameter;
                page.NavigateTo(new PoiEventPage(p.id, CaltezaType.EVENT));
            }

        }


    }

}

/*
 * Builds a DataTemplate for rows of a structure list whose kind, building, floor or room, is
 * chosen by the StructureElementType passed in. Each row shows a logo picked by that kind beside
 * the element's bound name and a fixed Italian caption for the kind. The kind is captured by the
 * factory lambda, so every cell of one template gets the same logo and caption.
 */
using CalteZa.Models;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class StructureElementTemplate
    {

        public DataTemplate template;


        /// <summary>
        /// Set by the switch each time the factory runs and read right after by typeLabel, so the
        /// caption always matches the logo of the same cell.
        /// </summary>
        private string elementType;
        //Template Cell of the structure elements: Floor, Building, Room
        public StructureElementTemplate(StructureElementType type)
        {
            // The factory runs once per cell, repeating the switch every time.
            template = new DataTemplate(() =>
            {
                Grid g = new Grid { };
                // The logo gets 30 percent of the width and the text 70 percent.
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.30, GridUnitType.Star) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });

                Image logo = new Image()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFit,
                };
                // Any value other than the three named kinds falls back to the room logo and
                // "Sala", exactly as ROOM does.
                switch (type)
                {
                    case StructureElementType.BUILDING:
                        logo.Source = "building.png";
                        elementType = "Edificio";
                        break;
                    case StructureElementType.FLOOR:
                        logo.Source = "floor.png";
                        elementType = "Piano";
                        break;
                    case StructureElementType.ROOM:
                        logo.Source = "room.png";
                        elementType = "Sala";
                        break;
                    default:
                        logo.Source = "room.png";
                        elementType = "Sala";
                        break;
                }

                StackLayout logoContainer = new StackLayout()
                {
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                        {
                            logo
                        }
                };

                StackLayout sl = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["White"],
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                };


                // The caption is copied from elementType when the cell is made, not bound, so it
                // stays the same whatever item the cell shows.
                Label typeLabel = new Label
                {
                    Text = elementType,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    VerticalTextAlignment = TextAlignment.Center

                };
                Label structureName = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The name is the only value taken from the item.
                structureName.SetBinding(Label.TextProperty, "name");


                // Name first, then the caption below it.
                sl.Children.Add(structureName);
                sl.Children.Add(typeLabel);

                g.Children.Add(logoContainer, 0, 0);
                g.Children.Add(sl, 1, 0);

                StackLayout cc = new StackLayout();
                cc.Children.Add(g);

                return new ViewCell
                {
                    View = cc
                };

            });


        }

    }


}

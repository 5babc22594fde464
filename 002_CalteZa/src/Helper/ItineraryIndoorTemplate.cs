/*
 * Builds a DataTemplate for a vertical itinerary list. Each cell has a narrow left column holding
 * a circle marker drawn over a black connector bar, and a framed white box on the right showing
 * the item's name. The bar's visibility is bound to the item's noLast value, so the connector can
 * be hidden item by item. The template is created once in the constructor and exposed through the
 * public field.
 */
using Xamarin.Forms;

namespace CalteZa.Helper {
    public class ItineraryIndoorTemplate {
        public DataTemplate template;

        public ItineraryIndoorTemplate() {
            template = new DataTemplate(() => {

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The fixed 30-unit column holds the bar and the marker, and the star column gives
                // the frame all remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                grid.RowSpacing = -2;
                grid.ColumnSpacing = 0;
                grid.BackgroundColor = Color.Transparent;
                grid.Margin = new Thickness(0);
                
                // This is an 8-wide bar centered in the marker column that fills its row
                // vertically, so bars in consecutive cells can join into one line. Its IsVisible
                // is bound to noLast.
                BoxView topLine = new BoxView {
                    WidthRequest = 8,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Black,
                };
                topLine.SetBinding(BoxView.IsVisibleProperty, "noLast");


                // The circle is top-aligned in the same cell as the bar, so it sits at the top of
                // the connector.
                Image img = new Image {
                    VerticalOptions = LayoutOptions.Start,
                    Source = "generic_circle.png"
                };

                // The 5-unit vertical margin spaces the frames apart. The label is bound after
                // construction by casting the frame's content, which only works while the Label
                // stays the StackLayout's first child.
                Frame frame = new Frame {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 5),
                    Content = new StackLayout {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Orientation = StackOrientation.Vertical,
                        BackgroundColor = (Color)Application.Current.Resources["White"],
                        Children =
                        {
                            new Label {
                                TextColor = Color.Black,
                                FontSize=16,
                                VerticalTextAlignment=TextAlignment.Center
                            }
                        }
                    }
                };
                ((Label)((StackLayout)frame.Content).Children[0]).SetBinding(Label.TextProperty, new Binding("name"));



                // The bar is added before the circle in the same cell, so the circle is drawn on
                // top of it. Reversing these two lines would hide the marker behind the bar.
                grid.Children.Add(topLine, 0, 0);
                grid.Children.Add(img, 0, 0);
                grid.Children.Add(frame, 1, 0);

                // The grid is wrapped in a StackLayout inside a ViewCell, so the template can be
                // used as a cell template.
                return new ViewCell {
                    View = new StackLayout {
                        Children = {
                            grid
                        }
                    }
                };
            });
        }
    }
}

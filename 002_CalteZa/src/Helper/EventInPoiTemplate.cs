/*
 * Builds a Xamarin.Forms DataTemplate for list cells that each show an event: a square image on
 * the left and three stacked labels on the right, all inside a rounded, bordered frame on a padded
 * white background. The constructor creates the template once and stores it in the public field.
 * The factory lambda runs for every cell, so each cell gets its own view tree. Colors are read
 * from the application resources whenever a cell is created, so the keys "White", "LightGray" and
 * "Primary" must be present by then. All bindings resolve against the cell's item: name, Start,
 * End and Icon.path.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CalteZa.Helper {
    public class EventInPoiTemplate {
        public DataTemplate template;

        public EventInPoiTemplate() {
            template = new DataTemplate(() => {

                // Full Rectangle Color
                StackLayout layout = new StackLayout {
                    BackgroundColor = (Color)Application.Current.Resources["White"],
                    Padding = new Thickness(10),
                };

                // Background for Text and Image
                Frame frame = new Frame {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                    CornerRadius = 10,
                    Padding = new Thickness(5),
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                };

                Grid frameGrid = new Grid {
                    BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                };
                // The row height and the first column's width both come from 0.15 of
                // App.ScreenHeight, which keeps the image area square. For example, a screen
                // height of 800 gives a 120 by 120 image cell.
                frameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                frameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                // This is the only star column, so it takes all the width left after the image
                // column and the 5-unit spacing, whatever its weight.
                frameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
                frameGrid.ColumnSpacing = 5;
                frameGrid.VerticalOptions = LayoutOptions.Center;

                Grid textGrid = new Grid();
                // The three star rows split the text grid's height 4:3:3, giving the name 40% and
                // each time label 30%.
                textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });

                // The literal text is set first and is then targeted by the name binding just
                // below.
                Label nameText = new Label {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Helper.FindResource("OpenSansSemiBold"),
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    Padding = new Thickness(20, 0, 0, 0),
                    Text = "NESSUN POI"
                };
                nameText.SetBinding(Label.TextProperty, "name");

                Label startTimeText = new Label {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Helper.FindResource("OpenSansRegular"),
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    Padding = new Thickness(20, 0, 0, 0),
                };
                startTimeText.SetBinding(Label.TextProperty, "Start");


                Label endTimeText = new Label {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Helper.FindResource("OpenSansRegular"),
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    Padding = new Thickness(20, 0, 0, 0),
                };
                endTimeText.SetBinding(Label.TextProperty, "End");

                textGrid.Children.Add(nameText, 0, 0);
                textGrid.Children.Add(startTimeText, 0, 1);
                textGrid.Children.Add(endTimeText, 0, 2);

                AbsoluteLayout picLayout = new AbsoluteLayout();


                // The CachedImage shows loading.gif while its source loads. Its source is bound
                // further down to the nested path Icon.path, and Aspect.Fill stretches the picture
                // to the frame without keeping its ratio.
                Frame imageFrame = new Frame {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 5,
                    Padding = new Thickness(3),
                    Content = new CachedImage {
                        LoadingPlaceholder = "loading.gif",
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.Fill
                    }
                };
                // Proportional bounds (0, 0, 1, 1) with all flags set make the image frame fill
                // the whole AbsoluteLayout, and therefore the square grid cell.
                AbsoluteLayout.SetLayoutBounds(imageFrame, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(imageFrame, AbsoluteLayoutFlags.All);
                picLayout.Children.Add(imageFrame);

                frameGrid.Children.Add(picLayout, 0, 0);
                frameGrid.Children.Add(textGrid,1,0);
                ((CachedImage)imageFrame.Content).SetBinding(CachedImage.SourceProperty, "Icon.path");
                frame.Content = frameGrid;



                layout.Children.Add(frame);

                // The view is wrapped in a ViewCell so it can serve as a cell template.
                return new ViewCell { View = layout };
            });
        }
    }
}

/*
 * Builds a DataTemplate for structure items, set up by a CaltezaType. Each cell is a bordered
 * light-gray card with a square image from the item's icon.path and a name label beside it. For
 * ARTEFACT the label binds to alias, for any other type to name; the choice is made inside the
 * factory from the captured type, so it holds for every cell of one template.
 */
using CalteZa.Models;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class StructureItemListTemplate
    {
        public DataTemplate template;
        public StructureItemListTemplate(CaltezaType type)
        {
            this.template = new DataTemplate(() =>
            {

                // White strip with 10 units of padding, so each card stands apart from its
                // neighbours.
                StackLayout strFrame = new StackLayout { BackgroundColor = (Color) Application.Current.Resources["White"], Padding = new Thickness(10) };
                Frame detailsFrame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                    CornerRadius = 10,
                    Padding = 5,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                };
               
                Grid g = new Grid { BackgroundColor = (Color)Application.Current.Resources["LightGray"] };
                // Row height and first column width are both App.ScreenHeight * 0.15, a square
                // image area: 105 by 105 on a 700-high screen.
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                // Being the only star column, it takes all remaining width; the 0.7 weight has no
                // effect on its own.
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star)});
                g.ColumnSpacing = 5;
                g.VerticalOptions = LayoutOptions.Center;

                Grid gd = new Grid();
                // Rows weighted 0.4, 0.3 and 0.3; the name sits in the top 40 percent.
                gd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) });
                gd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
                gd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });

                Label structureName = new Label
                {
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Helper.FindResource("OpenSansSemiBold"),
                    Padding = new Thickness(20,0,0,0)
                };

                gd.Children.Add(structureName, 0, 0);

                AbsoluteLayout absoluteLayout = new AbsoluteLayout();
                // Padding of 3 leaves a thin frame border around the image, and AspectFit keeps
                // the whole picture visible.
                Frame im_frame = new Frame
                {
                    CornerRadius = 5,
                    Padding = 3,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                var icon = new FFImageLoading.Forms.CachedImage()
                {
                    LoadingPlaceholder = "loading.gif",
                    Aspect = Aspect.AspectFit,


                };
                im_frame.Content = icon;

                // Proportional bounds of (0, 0, 1, 1) with the All flag stretch the frame over the
                // whole image cell.
                AbsoluteLayout.SetLayoutBounds(im_frame, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(im_frame, AbsoluteLayoutFlags.All);
                absoluteLayout.Children.Add(im_frame);
                g.Children.Add(absoluteLayout, 0, 0);

                g.Children.Add(gd, 1, 0);

                icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "icon.path");
               

               
                
                // Artefacts show their alias; every other type shows its name.
                if (type == CaltezaType.ARTEFACT)
                {
                    structureName.SetBinding(Label.TextProperty, "alias");
                } else
                {
                    structureName.SetBinding(Label.TextProperty, "name");
                }
                
                detailsFrame.Content = g;

                strFrame.Children.Add(detailsFrame);

                return new ViewCell
                {
                    View = strFrame
                };
            });
        }

    }
}

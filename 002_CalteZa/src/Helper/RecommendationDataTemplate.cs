/*
 * Builds one DataTemplate, exposed through the public template field, for cards showing a
 * recommended item: a rounded image on the left and a title beside it, inside a bordered frame.
 * Each call of the template's factory creates fresh views and binds them to the list item's icon,
 * name and color properties, so every cell gets its own controls while the template object itself
 * is shared.
 */
using System.Linq;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using CalteZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XfEffects.Effects;

namespace CalteZa.Helper
{
    public class RecommendationDataTemplate
    {
        public DataTemplate template;
        public RecommendationDataTemplate()
        {
            // The lambda runs once per cell the list creates, not once in the constructor, so
            // every view below belongs to a single cell.
            this.template = new DataTemplate(() =>
            {


                // Title shown in the top row of the details grid; "NESSUN POI" shows only until
                // the name binding resolves. AutoFit on width lets the Forms9Patch label shrink
                // its font so up to three lines fit the half-screen-wide request.
                Forms9Patch.Label titleL = new Forms9Patch.Label
                {
                    HeightRequest = App.ScreenHeight * 0.065,
                    WidthRequest = App.ScreenWidth * 0.5,
                    TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"],
                    Text = "NESSUN POI",
                    VerticalTextAlignment = TextAlignment.Start,
                    MaxLines = 3,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    FontSize = 16,



                };

                var l = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    Text = "NESSUN POI",
                    HeightRequest = App.ScreenHeight * 0.065,
                    WidthRequest = (App.ScreenWidth - App.ScreenHeight* 0.15) * 0.7,
                    MaxLines = 2
                };



                // A single row whose height equals the first column's width, both App.ScreenHeight
                // * 0.15, keeps the image cell square: a screen height of 800 gives 120 by 120.
                // The remaining width is split 0.7 to 0.3 between the two star columns.
                Grid grid = new Grid { };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.ScreenHeight * 0.15, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

                // Three rows weighted 0.5, 0.25 and 0.25; the title goes in the top one, which
                // takes half the card's height.
                Grid dettagli = new Grid() { };
                dettagli.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
                dettagli.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
                dettagli.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });

                dettagli.Children.Add(titleL, 0, 0);



                AutoFitFontSizeEffect autosize = new XfEffects.Effects.AutoFitFontSizeEffect();
                l.Effects.Add(autosize);
               


                // AspectFill crops the picture to fill the square cell, and the loading gif shows
                // until FFImageLoading has loaded the bound icon.
                CachedImage icon = new CachedImage()
                {
                    LoadingPlaceholder = "loading.gif",
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,


                };
                if (icon.Height > icon.Width)
                {
                    icon.VerticalOptions = LayoutOptions.Fill;
                }
                else if (icon.Height < icon.Width)
                {
                    icon.HorizontalOptions = LayoutOptions.Fill;
                }

                AbsoluteLayout absoluteLayout = new AbsoluteLayout();
                // The frame clips the image to its 5-unit rounded corners, and zero padding lets
                // the picture reach the frame's edge.
                Frame im_frame = new Frame
                {
                    CornerRadius = 5,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    IsClippedToBounds = true,
                    Content = icon
                 };


                // Proportional bounds of (0, 0, 1, 1) with the All flag make the frame fill the
                // whole AbsoluteLayout, and so the whole square grid cell.
                AbsoluteLayout.SetLayoutBounds(im_frame, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(im_frame, AbsoluteLayoutFlags.All);
                absoluteLayout.Children.Add(im_frame);

                grid.Children.Add(absoluteLayout, 0, 0);
                grid.Children.Add(dettagli, 1, 0);



                // Bindings resolve against each cell's BindingContext, the list item: icon feeds
                // the image source and name the title.
                icon.SetBinding(CachedImage.SourceProperty, "icon");
                titleL.SetBinding(Xamarin.Forms.Label.TextProperty, "name");

 

                Frame frame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    CornerRadius = 10,
                    Padding = 5,
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    Content = grid
                };
                // The frame and the grid both bind their background to the item's color, so the
                // whole card, padding included, takes that color.
                frame.SetBinding(VisualElement.BackgroundColorProperty, "color");
                grid.SetBinding(VisualElement.BackgroundColorProperty, "color");

                // Padding of 10 around the frame spaces the cards apart in the list.
                StackLayout strFrame = new StackLayout()
                {
                    Padding = new Thickness(10),
                    
                    Children =
                    {
                         frame
                    }
                };

                return new ViewCell
                {
                    View = strFrame
                };
            });
        }
    }
}

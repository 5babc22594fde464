/*
 * Static helpers that build Xamarin.Forms views by code for pages to insert: a dimmed loading
 * overlay, a bare centered spinner, a list-cell DataTemplate, icon labels and accordions.
 * Positioning goes through AbsoluteLayout with every proportional flag set, so coordinates and
 * sizes are fractions of the parent, not device units. Colors are looked up by key in
 * Application.Current.Resources each time a view is built, so those keys must exist before any
 * helper runs. The class keeps no state, and each view-building call creates new views.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using CalteZa.CustomControls;
using CalteZa.Models;
using CalteZa.Views;
using FFImageLoading;
using FFImageLoading.Forms;

namespace CalteZa.Helper
{
    public class LayoutHelper
    {

        /// <summary>
        /// Builds a hidden, semi-transparent overlay with a white spinner and a bold caption
        /// centered in it, adds it as the last child of currentLayout and returns it. The caller
        /// shows or hides the overlay by toggling IsVisible on the returned StackLayout. Because it
        /// is added last, it sits above the children currentLayout already holds at that moment.
        /// </summary>
        public static StackLayout createActivityIndicatorContainer(AbsoluteLayout currentLayout, string message = "loading...")
        {
            // Alpha 180 of 255 is about 70% opacity, so the page beneath stays faintly visible.
            StackLayout activityStack = new StackLayout(){
                Padding = 20,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0,0,0,180)
            };

            StackLayout labelActivityStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            ActivityIndicator activityIndicator = new ActivityIndicator { Color = Color.White, IsRunning = true , IsVisible = true };
            Label activityLabel = new Label
            {
                TextColor = Color.White,
                Text = message,
                FontSize = 18.0,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };

            labelActivityStack.Children.Add(activityIndicator);
            labelActivityStack.Children.Add(activityLabel);

            activityStack.Children.Add(labelActivityStack);

            // Bounds (0,0,1,1) under AbsoluteLayoutFlags.All make x, y, width and height
            // proportions of the parent, so the overlay covers the whole of currentLayout even
            // when it resizes.
            currentLayout.Children.Add(activityStack);
            AbsoluteLayout.SetLayoutFlags(activityStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(activityStack, new Rectangle(0d, 0d, 1d, 1d));

            return activityStack;
        } 

        /// <summary>
        /// Returns a new AbsoluteLayout that fills its container and holds only a black spinner.
        /// Unlike createActivityIndicatorContainer it attaches itself nowhere, so the caller must
        /// place the returned layout.
        /// </summary>
        public static AbsoluteLayout showLoadingIndicator()
        {
            ActivityIndicator indicator = createActivityIndicator();
            AbsoluteLayout layout = new AbsoluteLayout() {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand };
            // A proportional position of 0.5 centers the spinner, because AbsoluteLayout subtracts
            // the child's own size before applying the fraction.
            setToPointOfTheScreen(indicator, 0.5f, 0.5f);
            layout.Children.Add(indicator);
            return layout;
        }

        private static ActivityIndicator createActivityIndicator() {
            return new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Black,
                IsRunning = true,
                IsVisible = true
            };
        }

        /// <summary>
        /// With AbsoluteLayoutFlags.All, x and y are fractions from 0 to 1 of the parent's free
        /// space: (0,0) is top-left and (1,1) is bottom-right. AutoSize keeps the child's measured
        /// size. The settings only take effect once obj is a child of an AbsoluteLayout.
        /// </summary>
        public static void setToPointOfTheScreen(BindableObject obj, float x, float y)
        {
            AbsoluteLayout.SetLayoutFlags(obj, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(
                obj, new Rectangle(x, y, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }

        /// <summary>
        /// Multiplies before dividing, in double arithmetic, so fractions survive. For example,
        /// percentage(200, 15) gives 3000 / 100 = 30, and percentage(5, 50) gives 2.5. Negative or
        /// above-100 percentages pass through unchecked.
        /// </summary>
        public static double percentage(double originaleValue, int percentageValue)
        {
            return (originaleValue * percentageValue)/100;
        }


        /// <summary>
        /// Overload that also takes a proportional size. For example, (0, 0, 1, 0.5) fills the top
        /// half of the parent.
        /// </summary>
        public static void setToPointOfTheScreen(BindableObject obj, double x, double y, double width, double height) {
            AbsoluteLayout.SetLayoutFlags(obj, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(
                obj, new Rectangle(x, y, width, height));
        }

        public static StackLayout createCellStackLayout( LayoutOptions horizontalLayoutOptions, LayoutOptions verticalLayoutOptions)
        {
            return new StackLayout
            {
                HorizontalOptions = horizontalLayoutOptions,
                VerticalOptions = verticalLayoutOptions
            };
        }

        /// <summary>
        /// Cells show an image in the left 40% and three text rows in the right 60%. Binding paths
        /// are fixed here and captured by the factory. For type "event" they become
        /// "event.icon.path" and "event.category.color", and the middle line binds dateStart
        /// instead of organization.name; any other value keeps the plain paths. A null type throws
        /// at Equals.
        /// </summary>
        public static DataTemplate getCellList(string type)
        {
            string iconPath = "icon.path";
            string strCategory = "category.color";
            string midData = "organization.name"; 
            if (type.Equals("event"))
            {
                iconPath = "event" + '.' + iconPath;
                strCategory = "event" + '.' + strCategory;
                midData = "dateStart";
            }


            // The factory runs once per cell the list creates, so each cell gets its own views,
            // with bindings resolving against that cell's item.
            return new DataTemplate(() =>
            {

                Label lblName = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LightGray"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                Label lblMidData = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LightGray"],
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
            
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                };
                Label lblPlace = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["LightGray"],
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13,
                    FontAttributes = FontAttributes.Italic
                };

              
                lblName.SetBinding(Label.TextProperty, "displayName");
                lblMidData.SetBinding(Label.TextProperty, midData);
                lblPlace.SetBinding(Label.TextProperty, "geoposition.address");


                CachedImage image = new CachedImage()
                {
                    LoadingPlaceholder = "no_image.png",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFill,
                    Margin = new Thickness(5, 0, 0, 0)
                };



                image.SetBinding(CachedImage.SourceProperty, iconPath);
                // The category color is bound on both the image and its grid, so it also fills the
                // image's 5-unit left margin.
                image.SetBinding(CachedImage.BackgroundColorProperty, strCategory);


                Grid imageGrid = new Grid
                {
                    
                };

                // BackgroundColorProperty is the shared VisualElement property, so binding it on a
                // Grid colors the grid.
                imageGrid.SetBinding(CachedImage.BackgroundColorProperty, strCategory);
                imageGrid.Children.Add(image, 0, 0);

                /* contiene le info a destra */

                Grid layoutInfo = new Grid();
                layoutInfo.RowSpacing = 0;


                layoutInfo.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                }
                );
                layoutInfo.RowDefinitions.Add(
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                );
                layoutInfo.RowDefinitions.Add(
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                    );
                // Only column 0 receives children, so the 0.3 star column stays empty and the text
                // is held to 70% of the info area.
                layoutInfo.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width = new GridLength(0.7, GridUnitType.Star)
                    }
                );
                layoutInfo.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width = new GridLength(0.3, GridUnitType.Star)
                    }
                );


                layoutInfo.Children.Add(lblName, 0, 0);
                layoutInfo.Children.Add(lblMidData, 0, 1);
                layoutInfo.Children.Add(lblPlace, 0, 2);

                Grid layout = new Grid();

                layout.RowDefinitions.Add(
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                );

                layout.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width = new GridLength(0.4, GridUnitType.Star)
                    }
                );

                layout.ColumnDefinitions.Add(
                    new ColumnDefinition
                    {
                        Width = new GridLength(0.6, GridUnitType.Star)
                    }
                );

                layout.BackgroundColor = Color.White;
                layout.Padding = new Thickness(0, 0, 0, 0);
                layout.Children.Add(imageGrid, 0, 0);
                layout.Children.Add(layoutInfo, 1, 0);

            

                ViewCell viewCell = new ViewCell { View = layout };
                viewCell.IsEnabled = true;
    
                return viewCell;
            });


        }

        /// <summary>
        /// Returns a vertically centered label drawn in the font resolved from the font argument.
        /// The color argument is a resource key whose value is cast to Color, so a missing key or a
        /// non-Color value throws when the label is built.
        /// </summary>
        public static Label labelIcon(string indicator = "\uF077", int size = 30, string color = "AppBlue", string font= "FontAwesomeSolid")
        {
           
            Label indicatorLabel = new Label
            {
                Text = indicator,
                FontFamily = Helper.FindResource(font),
                TextColor = (Color)Application.Current.
                Resources[color],
                FontSize = size
            };
            indicatorLabel.VerticalOptions = LayoutOptions.Center;
            return indicatorLabel;
        }

        /// <summary>
        /// Creates an Accordion with the given title on the LightGrayBackground resource color.
        /// </summary>
        public static Accordion createAccordion(string title)
        {
            return new Accordion()
            {
                Title = title,
                BackgroundColor = (Color)Application.Current.Resources["LightGrayBackground"]
            };
        }

        /// <summary>
        /// Remove all the html tag from the translated text
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string removeHtmlTag(string input)
        {
            // Example: <br> <strong></strong> etc. have to be removed
            input = System.Text.RegularExpressions.Regex.Replace(input, @"<.*?>", String.Empty);
            // The lazy ".*?" stops at the first ">", so "<b>x</b>" becomes "x"; a greedy match
            // would delete the text between tags. "&nbsp;" is removed, not replaced by a space, so
            // words around it join.
            return System.Text.RegularExpressions.Regex.Replace(input, @"&nbsp;", String.Empty);
        }
    }
}

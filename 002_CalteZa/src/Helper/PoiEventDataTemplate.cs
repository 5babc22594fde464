/*
 * Builds the ListView cell template shared by points of interest and events. Each cell is a
 * rounded, color-bound frame holding a square image, the item's name, its rating and a category
 * glyph. An instance is tied to one BasePage. Passing select as true adds a heart button;
 * otherwise, calling setAsItineraryStep adds a visited-state button. Either button carries the
 * bound item and, when tapped, hands it to the page's view model, but only if that model is
 * exactly an ExploreViewModel.
 */
using System;
using FFImageLoading;
using FFImageLoading.Forms;
using XfEffects.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using CalteZa.Models;
using CalteZa.ViewModel;
using CalteZa.Views;

namespace CalteZa.Helper
{
    /*
     * Get the format of item in the listview for Poi and Event
     * The UI is the same but the modality is differente beacause we can
     * save event using the same icon or we can add poi to our itinerary
     * 
     */

    public class PoiEventDataTemplate
    {
        /// <summary>
        /// Page whose viewModel receives button taps; it is set once, by the constructor.
        /// </summary>
        private BasePage page;
        /// <summary>
        /// This flag is read inside the template factory each time a cell is built, not when the
        /// template is created, so setting it later still affects cells created afterwards.
        /// </summary>
        private bool isItineraryStep;

        public void setAsItineraryStep()
        {
            this.isItineraryStep = true;
        }

        public PoiEventDataTemplate(BasePage page)
        {
            this.page = page;
        }

        /// <summary>
        /// Get the format of item in the listview 
        /// </summary>
        /// <param name="select"> If true the event can be added to our favourties otherwise </param>
        /// <returns></returns>
        public DataTemplate getPoiEventDataTemplate(Boolean select) { 

            Grid parentGrid;

            // The factory runs for every cell and builds a fresh view tree whose bindings resolve
            // against that cell's item; select is captured when this method is called.
            return new DataTemplate(() =>
            {

                /* Grid principale*/
                parentGrid = new Grid();


                /*
                 * Stacklayout comprende il frame
               * 
               * * Frame comprende la grid principale
               */

                StackLayout parentStackLayout = new StackLayout
                {
                    Padding = new Thickness(10)
                };

                Frame frame = new Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 10,
                    Padding = new Thickness(5, 5, 5, 5),
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    HasShadow = false
                };

                frame.SetBinding(Frame.BackgroundColorProperty, "color");

                /* Fine Frame*/



                Grid gridInfo = new Grid();
                // Frame.BackgroundColorProperty is the shared VisualElement property, so the inner
                // grid binds to the item's color just like the frame.
                gridInfo.SetBinding(Frame.BackgroundColorProperty, "color");

                // The row height and the first column width are both 15% of App.ScreenHeight,
                // which makes the image area square: 120 by 120 on an 800-unit-tall screen. The
                // remaining width splits 70/30 between the text and the button column.
                gridInfo.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(App.ScreenHeight * 0.15)
                });
                gridInfo.ColumnDefinitions.Add(
                    new ColumnDefinition()
                    {
                        Width = new GridLength(App.ScreenHeight * 0.15)
                    }
                );
                gridInfo.ColumnDefinitions.Add(
                    new ColumnDefinition()
                    {
                        Width = new GridLength(0.7, GridUnitType.Star)
                    }
                );
                gridInfo.ColumnDefinitions.Add(
                    new ColumnDefinition()
                    {
                        Width = new GridLength(0.30, GridUnitType.Star)
                    }
                );

                double fontSize;
                // Glyph size scales with screen height; for example, 0.025 × 800 = 20.
                fontSize = 0.025* App.ScreenHeight;

                Grid gridVerticalInfo = new Grid();
                // Star heights 0.5, 0.25 and 0.25 give the name half of the text column and give
                // the rating and the category a quarter each.
                gridVerticalInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
                gridVerticalInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
                gridVerticalInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });


                // The label fits its font to the requested width, on up to three lines. Its
                // placeholder text is replaced by the "name" binding added later in the factory.
                var labelPoiName = new Forms9Patch.Label
                {
                    HeightRequest = App.ScreenHeight * 0.065,
                    WidthRequest = App.ScreenWidth * 0.5,
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    Text = "NESSUN POI",
                    VerticalTextAlignment = TextAlignment.Start,
                    MaxLines = 3,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    FontSize = 16                    
                };

                gridVerticalInfo.Children.Add(labelPoiName, 0, 0);

                var labelDescription = new Label
                {
                    TextColor = (Color)Application.Current.Resources["Primary"],
                    Text = "NESSUN POI",
                    HeightRequest = App.ScreenHeight * 0.065,
                    WidthRequest = (App.ScreenWidth - App.ScreenHeight*0.15)* 0.7,
                    MaxLines = 2
                };
                var autoFitEffect = new AutoFitFontSizeEffect();
                labelDescription.Effects.Add(autoFitEffect);


                /* Ho aggiunto le valutazioni  */

                ValutationGrid valutationGrid = new ValutationGrid() { Valutation = 1 };
                gridVerticalInfo.Children.Add(valutationGrid, 0, 1);

                // The literal "4" is replaced by the iconType binding, whose value is drawn in
                // CaltezaFont.
                var labelCategory = new Label
                {
                    Text = "4",
                    FontFamily = CalteZa.Helper.Helper.FindResource("CaltezaFont"),
                    TextColor = (Color)Application.Current.Resources["AppBlue"],
                    FontSize = fontSize
                };

                labelCategory.VerticalOptions = LayoutOptions.Center;
                labelCategory.SetBinding(Label.TextProperty, "iconType");


                gridVerticalInfo.Children.Add(labelCategory, 0, 2);


                /*Fine icone su destra*/



                AbsoluteLayout absoluteLayout = new AbsoluteLayout();

                // IsClippedToBounds with zero padding trims the AspectFill image to the frame's
                // rounded area.
                var frameIcon = new Frame()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    CornerRadius = 5,
                    Padding = new Thickness(0),
                    IsClippedToBounds = true
                };

                var imagePoiEvent = new CachedImage()
                {
                    LoadingPlaceholder = "loading.gif",
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                if (imagePoiEvent.Height > imagePoiEvent.Width)
                    imagePoiEvent.VerticalOptions = LayoutOptions.Fill;
                else if (imagePoiEvent.Height < imagePoiEvent.Width)
                    imagePoiEvent.HorizontalOptions = LayoutOptions.Fill;



                // Binding paths are case-sensitive, so this one reads a property named Icon on the
                // item.
                imagePoiEvent.SetBinding(CachedImage.SourceProperty, "Icon.path");

                frameIcon.Content = imagePoiEvent;

                AbsoluteLayout.SetLayoutBounds(frameIcon, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(frameIcon, AbsoluteLayoutFlags.All);

                absoluteLayout.Children.Add(frameIcon);

                /*Add add POi button */
                if (select)
                {
                    // Binding path "." makes the whole item the CommandParameter, which
                    // AddIcon_Clicked reads back. The button picture comes from the item's
                    // heart_image property.
                    Xamarin.Forms.ImageButton icon = new Xamarin.Forms.ImageButton();
 
                    icon.BackgroundColor = Color.Transparent;
                    icon.SetBinding(Xamarin.Forms.ImageButton.CommandParameterProperty,".");
                    icon.SetBinding(Xamarin.Forms.ImageButton.SourceProperty, "heart_image");
                    icon.Clicked += AddIcon_Clicked;
                    gridInfo.Children.Add(icon, 2, 0);
                }
                else if (this.isItineraryStep)
                {
                    // This button is wired the same way, but its picture comes from visited_image.
                    // When select is false and isItineraryStep is not set, the third column stays
                    // empty.
                    Xamarin.Forms.ImageButton icon = new Xamarin.Forms.ImageButton();

                    icon.BackgroundColor = Color.Transparent;
                    icon.SetBinding(Xamarin.Forms.ImageButton.CommandParameterProperty, ".");
                    icon.SetBinding(Xamarin.Forms.ImageButton.SourceProperty, "visited_image");
                    icon.Clicked += AddIcon_Clicked;
                    gridInfo.Children.Add(icon, 2, 0);

                }
                

                /*Fine add poi button */

                gridInfo.Children.Add(absoluteLayout, 0, 0);
                gridInfo.Children.Add(gridVerticalInfo, 1, 0);

                labelPoiName.SetBinding(Label.TextProperty,"name");
                valutationGrid.SetBinding(ValutationGrid.ValutationProperty, "rating.averages");

                frame.Content = gridInfo;


                parentStackLayout.Children.Add(frame);

                return new ViewCell { View = parentStackLayout };

                

            });
        }

        /// <summary>
        /// Handles taps from either button. The cast throws if the bound item is not a PoiOrEvent.
        /// The view model type is compared with GetType, so a subclass of ExploreViewModel or a
        /// null viewModel makes the tap do nothing.
        /// </summary>
        private void AddIcon_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.ImageButton button = (Xamarin.Forms.ImageButton)sender;
            PoiOrEvent item = (PoiOrEvent)button.CommandParameter;

            if (page.viewModel != null && page.viewModel.GetType()== typeof(ExploreViewModel)) {
                ((ExploreViewModel)page.viewModel).swapPoiSelected(item);
            }
        }

        /// <summary>
        /// Opens the detail page for a Button's CommandParameter. A Poi opens by its id as
        /// CaltezaType.POI. Anything else is cast to Event and opens as EVENT, so it throws if the
        /// parameter is neither; a null parameter throws at GetType.
        /// </summary>
        private void openPoiPage(object sender, EventArgs e) {
            Xamarin.Forms.Button button = (Xamarin.Forms.Button)sender;
            
              

            if (button.CommandParameter.GetType()==typeof(Poi))
            {
                Poi poi = (Poi)button.CommandParameter;

                page.NavigateTo(new PoiEventPage(poi.id, Models.CaltezaType.POI));
            }
            else {
                Event ev = (Event)button.CommandParameter;
                page.NavigateTo(new PoiEventPage(ev.id, Models.CaltezaType.EVENT));
            }


        }

    }





}

/*
 * Shows the detail page for one structure element, such as a POI, building, floor, room, showcase,
 * artefact or a generic item, with every view bound to a StructureBaseViewModel built from the
 * element's type and id. The constructor builds a two-row grid: row 0 holds the cover image with
 * audio and indoor-itinerary buttons on top of it, and row 1 holds the gallery, the text, the
 * read-more button and two accordions, all inside a scroll view. Selecting a thumbnail, an
 * accordion item or read-more opens another page and first sets isOpenInfo, so OnDisappearing can
 * tell that forward step apart from really leaving. When a non-generic page is really left, its
 * LogAction gets an end time and is queued, and the queue is sent once it holds five or more
 * actions. Audio that is playing, buffering or prepared is stopped every time the page disappears.
 */
using System;

using FFImageLoading.Forms;
using MediaManager;
using CalteZa.CustomControls;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CalteZa.Views
{
    public class StructureBasePage : BasePage
    {
        //Cover
        CachedImage cover;
        ImageButton audioButton;
        ImageButton itineraryIndoorButton;
        StackLayout overlayButtonCoverLayout;
        //Cover

        //Gallery
        HVScrollGridView thumbnails;
        //Gallery

        //Textual Content Layout
        Label title;
        Label description;
        Label shortDescription;
        Button readmore;
        //Textual Content Layout

        //Info content
        Accordion firstAccordion;
        Accordion secondAccordion;
        ListView contentFirstAccordion;
        ListView contentSecondAccordion;
        //Info content

        Grid mainGrid;
        AbsoluteLayout mainAbsoluteLayout;
        StackLayout textualContentLayout;
        StackLayout infoStackLayout;
        StackLayout mainStackLayout;
        ScrollView scrollView;

        StructureBaseViewModel viewModel;
        int id;
        CaltezaType type;
        /// <summary>
        /// Each handler that opens another page from here sets this to true. OnDisappearing reads
        /// it once and clears it, so the next disappearance counts as leaving the page.
        /// </summary>
        bool isOpenInfo;
        /// <summary>
        /// Stays null for GENERIC pages. OnDisappearing returns before it touches this for that
        /// type.
        /// </summary>
        LogAction action;

        public StructureBasePage(CaltezaType type, int id)
        {
            this.id = id;
            this.type = type;
            // The view model also gets this page, and every binding path below is resolved against
            // it.
            viewModel = new StructureBaseViewModel(type, id, this);
            BindingContext = viewModel;

            isOpenInfo = false;

            mainGrid = new Grid();

            // Row 0 holds the cover and its height comes from the screen width: a width of 360
            // gives 240. Row 1 is three quarters of the screen height: a height of 800 gives 600.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (new GridLength(App.ScreenWidth / 1.5))});
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (new GridLength(App.ScreenHeight - App.ScreenHeight/4))});

            mainStackLayout = new StackLayout();
            textualContentLayout = new StackLayout
            {
                Padding = 10
            };
            infoStackLayout = new StackLayout();

            // Text and gallery are added before the info section, so they sit above the
            // accordions.
            mainStackLayout.Children.Add(textualContentLayout);
            mainStackLayout.Children.Add(infoStackLayout);

            // The define calls must run after both stack layouts exist, because gallery, text and
            // accordions are added into them. The gallery is defined before the text, so the
            // thumbnails come above the title.
            defineCover();
            defineGallery();
            defineTextualContent();
            defineAccordion();

            mainAbsoluteLayout = new AbsoluteLayout();
            // Row 1, column 0 is below the cover cell that defineCover filled.
            mainGrid.Children.Add(mainStackLayout, 0, 1);

            scrollView = new ScrollView
            {
                Content = mainGrid
            };

            // Proportional bounds of 0,0,1,1 with all flags make the scroll view fill the whole
            // absolute layout.
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            mainAbsoluteLayout.Children.Add(scrollView);
            mainLayout = mainAbsoluteLayout;

            // Only non-generic pages prepare a log entry recording that the details were opened.
            if (this.type != CaltezaType.GENERIC)
            {
                action = new LogAction()
                {
                    id_object = id,
                    type = this.type.ToString(),
                    operation = "Open details"
                };
            }
            setPageContent("loading");
        }

        private void defineCover()
        {
            cover = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Aspect = Aspect.Fill,
                LoadingPlaceholder = "loading.gif"
            };

            // The cover image follows the view model's cover.path, so it changes when the view
            // model replaces cover.
            cover.SetBinding(CachedImage.SourceProperty, "cover.path");
            var coverBackdrop = new StackLayout()
            {
                BackgroundColor = Color.White
            };

            // Artefacts get a light gray backdrop and every other type gets white.
            if(type.Equals(CaltezaType.ARTEFACT))
            {
                coverBackdrop.BackgroundColor = (Color)Application.Current.Resources["LightGray"];
            }
            coverBackdrop.Children.Add(cover);

            audioButton = new ImageButton();
            // Icon, visibility and command all come from the view model. stopAudio resets the icon
            // binding's source directly.
            audioButton.SetBinding(ImageButton.SourceProperty, "iconAudioButton");
            audioButton.SetBinding(ImageButton.IsVisibleProperty, "isVisibileAudioButton");
            audioButton.SetBinding(ImageButton.CommandProperty, "openAudio");

            itineraryIndoorButton = new ImageButton()
            {
                Source = "circle_itinerary_indoor.png"
            };
            itineraryIndoorButton.SetBinding(ImageButton.IsVisibleProperty, "isVisibileItineraryButton");
            itineraryIndoorButton.SetBinding(ImageButton.CommandProperty, "openItineraryIndoor");

            overlayButtonCoverLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(5)
            };

            overlayButtonCoverLayout.Children.Add(audioButton);
            overlayButtonCoverLayout.Children.Add(itineraryIndoorButton);

            // The cover on its backdrop and the button column share cell (0,0). The buttons are
            // added second, so they draw on top of the image.
            mainGrid.Children.Add(coverBackdrop,0,0);
            mainGrid.Children.Add(overlayButtonCoverLayout, 0,0);
        }

        private void defineGallery()
        {

            thumbnails = new HVScrollGridView
            {
                ListOrientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };

            thumbnails.SelectedItemChanged += Thumbnails_SelectedItemChanged;

            // Thumbnails use the "cv" variant of the shared thumbnail template.
            thumbnails.ItemTemplate = ThumbnailDataTemplate.getThumbnailDataTemplate("cv");
            thumbnails.SetBinding(HVScrollGridView.ItemsSourceProperty, "images");

            textualContentLayout.Children.Add(thumbnails);
        }

        /// <summary>
        /// Deselecting opens nothing and leaves isOpenInfo as it was. The modal slider gets the list
        /// view itself so it can read the selection.
        /// </summary>
        private async void Thumbnails_SelectedItemChanged(object sender, EventArgs e)
        {
            if (thumbnails.SelectedItem == null)
            {
                return;
            }
            isOpenInfo = true;

            var thumbnailGrid = (HVScrollGridView)sender;

            // The slider shares this page's view model.
            await Navigation.PushModalAsync(new SliderPage(viewModel, thumbnailGrid));
        }

        private void defineAccordion()
        {
            firstAccordion = new Accordion()
            {
                BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                IndicatorView = LayoutHelper.labelIcon("\uF077",30,"AppBlue", "FontAwesomeSolid")
            };

            firstAccordion.SetBinding(Accordion.TitleBindableProperty, "firstTitleAccordion");
            firstAccordion.SetBinding(Accordion.IsVisibleProperty, "isVisibleFirstAccordion");

            var firstAccordionContent = new StackLayout() {
                Padding = new Thickness(1, 5, 1, 1),
                BackgroundColor = Color.White,
            };

            contentFirstAccordion = new ListView();
            // The first list uses the BUILDING item template for every page type, and its items
            // come from childrenFirst.
            contentFirstAccordion.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "childrenFirst");

            contentFirstAccordion.ItemTemplate = new StructureItemListTemplate(CaltezaType.BUILDING).template;
            // The list is sized to show three rows: a screen height of 800 gives 160 per row and
            // 480 in all.
            contentFirstAccordion.HeightRequest = App.ScreenHeight/5 * 3;
            contentFirstAccordion.RowHeight = App.ScreenHeight / 5;
            contentFirstAccordion.SeparatorVisibility = SeparatorVisibility.None;
            contentFirstAccordion.ItemSelected += ContentFirstAccordion_ItemSelected;

            firstAccordionContent.Children.Add(contentFirstAccordion);
            firstAccordion.AccordionContentView = firstAccordionContent;

            secondAccordion = new Accordion()
            {
                BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                IndicatorView = LayoutHelper.labelIcon("\uF077", 30, "AppBlue", "FontAwesomeSolid")
            };

            secondAccordion.SetBinding(Accordion.TitleBindableProperty, "secondTitleAccordion");
            secondAccordion.SetBinding(Accordion.IsVisibleProperty, "isVisibleSecondAccordion");

            var secondAccordionContent = new StackLayout() {
                Padding = new Thickness(1, 5, 1, 1)
            };
            contentSecondAccordion = new ListView();

            contentSecondAccordion.HeightRequest = App.ScreenHeight / 5 * 3;
            contentSecondAccordion.RowHeight = App.ScreenHeight / 5;
            contentSecondAccordion.SeparatorVisibility = SeparatorVisibility.None;
            contentSecondAccordion.ItemSelected += ContentSecondAccordion_ItemSelected;
            contentSecondAccordion.ItemTemplate = new StructureItemListTemplate(CaltezaType.ARTEFACT).template;
            contentSecondAccordion.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "childrenSecond");

            secondAccordionContent.Children.Add(contentSecondAccordion);
            secondAccordion.AccordionContentView = secondAccordionContent;

            infoStackLayout.Children.Add(firstAccordion);
            infoStackLayout.Children.Add(secondAccordion);
        }

        private async void ContentFirstAccordion_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The null selection comes from resetting SelectedItem below, after the child page
            // was pushed, so it must not set isOpenInfo again.
            if (((ListView)sender).SelectedItem == null)
            {
                return;
            }
            isOpenInfo = true;
            boxLoading.IsVisible = true;

            // Each page type opens the next level down: POI to building, building to floor, floor
            // to room, room to showcase. Any other type opens nothing but still resets the
            // selection and hides the loading box.
            switch (type)
            {
                case CaltezaType.POI:
                    var itemBuilding = (Building)e.SelectedItem;
                    await Navigation.PushAsync(new StructureBasePage(CaltezaType.BUILDING, itemBuilding.id));
                    break;

                case CaltezaType.BUILDING:
                    var itemFloor = (Floor)e.SelectedItem;
                    await Navigation.PushAsync(new StructureBasePage(CaltezaType.FLOOR, itemFloor.id));
                    break;

                case CaltezaType.FLOOR:
                    var itemRoom = (Room)e.SelectedItem;
                    await Navigation.PushAsync(new StructureBasePage(CaltezaType.ROOM, itemRoom.id));
                    break;

                case CaltezaType.ROOM:
                    var itemShowCase = (ShowCase)e.SelectedItem;
                    await Navigation.PushAsync(new StructureBasePage(CaltezaType.SHOWCASE, itemShowCase.id));
                    break;
            }

            ((ListView)sender).SelectedItem = null;
            // This runs after PushAsync completes, which hides the loading box shown above.
            boxLoading.IsVisible = false;
        }

        /// <summary>
        /// Opening an artefact does not count as leaving this page.
        /// </summary>
        private async void ContentSecondAccordion_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (((ListView)sender).SelectedItem == null)
            {
                return;
            }
            isOpenInfo = true;
            boxLoading.IsVisible = true;
            // Every artefact opens as its own StructureBasePage of type ARTEFACT.
            await Navigation.PushAsync(new StructureBasePage(CaltezaType.ARTEFACT, ((Artefact)e.SelectedItem).id));
            ((ListView)sender).SelectedItem = null;
            boxLoading.IsVisible = false;
        }

        private void defineTextualContent()
        {
            title = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 16
            };
            title.SetBinding(Label.TextProperty, "title");


            description = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                FontSize = 13
            };
            description.SetBinding(Label.TextProperty, "description");

            shortDescription = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                FontSize = 13
            };
            shortDescription.SetBinding(Label.TextProperty, "shortDescription");

            readmore = new Button
            {
                TextColor = (Color)Application.Current.Resources["AppOrange"],
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                Text = "MOSTRA TUTTO"
            };

            // Visibility comes from isVisibleReadMore on the view model.
            readmore.SetBinding(Button.IsVisibleProperty, "isVisibleReadMore");
            readmore.Clicked += Readmore_Clicked;

            textualContentLayout.Children.Add(title);
            // Only the short description is shown here. The full text opens in DescriptionPage.
            textualContentLayout.Children.Add(shortDescription);
            textualContentLayout.Children.Add(readmore);
        }

        private async void Readmore_Clicked(object sender, EventArgs e)
        {
            isOpenInfo = true;
            boxLoading.IsVisible = true;
            // DescriptionPage gets the same view model, so it shows the same data without loading
            // it again.
            await Navigation.PushAsync(new DescriptionPage(viewModel));
            boxLoading.IsVisible = false;
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            // Playback is stopped whether the user moves forward or goes back.
            if (CrossMediaManager.Current.IsBuffering() ||
                CrossMediaManager.Current.IsPlaying() ||
                CrossMediaManager.Current.IsPrepared())
            {
                stopAudio();
            }
            // Going forward to a child page is not logged as leaving. The flag is cleared, so the
            // next disappearance is logged.
            if (isOpenInfo)
            {
                isOpenInfo = false;
                return;
            }

            if (type == CaltezaType.GENERIC)
            {
                return;
            }

            // Any exception while logging or sending is caught, and the page then only hides the
            // loading box and writes the message to the console.
            try
            {
                // The end time is stamped before the action is queued, once: a page left for real
                // once more (back from another tab) keeps its first end.
                if (action.time_end == null)
                {
                    action.setTimeEnd();
                    App.logUserAction.actions.Add(action);
                }
                // The log is sent in batches of five actions. sendLog empties the list; a batch
                // that failed to go stays and is sent again with the next action.
                if (App.logUserAction.actions.Count >= 5)
                {
                    // The loading box is shown while the batch is checked out and sent.
                    boxLoading.IsVisible = true;
                    App.logUserAction.setCheckout();
                    await App.logUserAction.sendLog();
                    boxLoading.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                boxLoading.IsVisible = false;
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// This is async void, so OnDisappearing goes on without waiting. The icon is reset only
        /// after Stop completes.
        /// </summary>
        private async void stopAudio()
        {
            await CrossMediaManager.Current.Stop();
            viewModel.iconAudioButton = "circle_audio_on.png";
        }
    }
}

/*
 * Shows the detail page of one place or event. The constructor builds an empty frame (map, header,
 * description, thumbnails, info grid), binds it to a PoiEventViewModel and calls setPageContent
 * with "loading". The first OnAppearing fetches the item by id from CaltezaAPI and fills that
 * frame. Info sections take successive rows of infoUtilGrid through the shared counter
 * infoUtilIndex, so their order on screen is the order in which OnAppearing adds them. Handlers
 * that push another page set isOpenInfoPage, so OnDisappearing logs the visit only when the page
 * is really left. Audio from the first content entry is toggled through isInPlaying and stopped
 * whenever the page disappears.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using MediaManager;
using MediaManager.Media;
using Plugin.MapsPlugin;
using CalteZa.CustomControls;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;


namespace CalteZa.Views
{
    public partial class PoiEventPage : BasePage
    {

        /// <summary>
        /// The loaded item, null until the first OnAppearing. OnAppearing treats null as "not
        /// loaded yet", so later appearances keep what is already built. For events it holds the
        /// EventOccurrence returned by GetEventDetail.
        /// </summary>
        private PoiOrEvent poi;
        EventOccurrence eventOccurrence;
        ScrollView scroll;
        Layout<View> absLayout;
        Map poiMap;
        HVScrollGridView thumbnails;
        ImageGalleryViewModel imageGallery;
        Label nameLabel;
        Label descriptionLabel;
        /// <summary>
        /// Id of the place or event. It is used for loading the detail and for reading the user's
        /// own review.
        /// </summary>
        int id;
        StackLayout stack;

        Label iconType;
        /// <summary>
        /// Cut-off for a description shown without a short_description. After HTML tags are
        /// removed, a 200-character text shows only its first 150 characters.
        /// </summary>
        const int MaxLength = 150;

        ValutationGrid valutation;
        /// <summary>
        /// Chooses between the place and the event path in OnAppearing, Visit_Clicked and the
        /// review calls.
        /// </summary>
        CaltezaType type;
        /// <summary>
        /// Log entry for this visit. It is created in the constructor with operation "Open
        /// details", gets its end time in OnDisappearing and is then queued in App.logUserAction.
        /// </summary>
        LogAction action;
        PoiEventViewModel poiEventViewModel;

        Grid mainGrid;
        StackLayout mainStackLayout;

        StackLayout toolsButtonsStack;
        ImageButton audio;
        ImageButton heartButton;
        ImageButton photo_360;
        /// <summary>
        /// True while the audio button is in its playing state. Audio_Clicked, audioStop and the
        /// finished handler reset it together with the button icon.
        /// </summary>
        bool isInPlaying;



        StackLayout infoMainStacklayout;
        Accordion infoAccordion;
        Accordion reviewAccordion;

        Grid infoUtilGrid;
        Label iconPosition;
        Label iconCalendar;
        Label iconWarning;
        Label iconContact;
        Label iconSite;
        Button visit;
        Button review;
        Label noReviewMesage;
        /// <summary>
        /// The label of the visit button, which differs for places and events.
        /// </summary>
        string visitText;

        /// <summary>
        /// Coordinates of the geoposition used for the map pin, copied when the address row is
        /// built. The navigation tap handler reads them. They stay 0 when the item has no
        /// geoposition, but then no address row exists to tap.
        /// </summary>
        double latitude;
        double longitude;

        StackLayout infoLayout;
        /// <summary>
        /// Next free row of infoUtilGrid. Each info section puts its icon in column 0 and its
        /// content in column 1 of this row, then increments it. Address, normal openings, special
        /// openings and contacts therefore stack in the order they are added.
        /// </summary>
        int infoUtilIndex;

        /// <summary>
        /// Set before this page pushes another page, so that the following OnDisappearing is not
        /// counted as the end of the visit. OnDisappearing clears it again.
        /// </summary>
        bool isOpenInfoPage;

        /// <summary>
        /// One recognizer is shared by the address text and the map icon, so tapping either one
        /// opens navigation to the same coordinates.
        /// </summary>
        TapGestureRecognizer gestureRecognizerOpenNavigation;

        /// <summary>
        /// Builds the frame of the page: map, header (stars, name, type icon, audio and heart),
        /// description, thumbnails and the info grid. The item itself is loaded on the first
        /// appearance, which fills the frame.
        /// </summary>
        public PoiEventPage(int id, CaltezaType type)
        {
            this.id = id;
            this.type = type;
            // The view model becomes the BindingContext. The bindings below, such as
            // "poi.heart_image", "heartToolbar" and "reviews.data", resolve against it.
            poiEventViewModel = new PoiEventViewModel(id, type);
            BindingContext = poiEventViewModel;

            isOpenInfoPage = false;
            infoUtilIndex = 0;
            action = new LogAction()
            {
                id_object = id,
                type = type.ToString(),
                operation = "Open details"
            };

            // The info icons must exist before OnAppearing places them in the grid.
            defineIcon();

            gestureRecognizerOpenNavigation = new TapGestureRecognizer();
            gestureRecognizerOpenNavigation.Tapped += GestureRecognizerOpenNavigation_Tapped;

            // Street map, one quarter of the screen high. Its pin and region are set only after
            // the item is loaded.
            poiMap = new Map
            {
                MapType = MapType.Street,
                HeightRequest = App.ScreenHeight / 4
            };

            //Header
            valutation = new ValutationGrid { HeightRequest = App.ScreenHeight * 0.04 };

            // Hidden until setAudio finds audio in the first content entry.
            audio = new ImageButton { IsVisible = false, BackgroundColor = Color.Transparent };
            audio.Clicked += Audio_Clicked;

            heartButton = new ImageButton { BackgroundColor = Color.Transparent };
            // The image follows poi.heart_image of the view model. OnAppearing sets that value
            // after loading and assigns poiEventViewModel.poi.
            heartButton.SetBinding(ImageButton.SourceProperty, "poi.heart_image");
            heartButton.Clicked += AddIcon_Clicked;

            toolsButtonsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            toolsButtonsStack.Children.Add(audio);
            toolsButtonsStack.Children.Add(heartButton);

            StackLayout headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            headerLayout.Children.Add(valutation);
            headerLayout.Children.Add(toolsButtonsStack);

            nameLabel = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["Primary"],
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // Created empty. Its text becomes the item's iconType once the item is loaded.
            iconType = LayoutHelper.labelIcon("", 30, "AppBlue", "CaltezaFont");

            StackLayout nameLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            nameLayout.Children.Add(nameLabel);
            nameLayout.Children.Add(iconType);

            descriptionLabel = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                FontSize = 14
            };

            // Places open their inner structure, events their whole description.
            visitText = type == CaltezaType.POI ? "VISITA" : "LEGGI TUTTO";
            // OnAppearing adds this button to the text stack only after loading, so it appears
            // below the description.
            visit = new Button
            {
                Text = visitText,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["AppOrange"],
                CornerRadius = 11
            };
            visit.Clicked += Visit_Clicked;

            // Holds header, name and description. OnAppearing later appends the visit button and,
            // for places with adjacency, the itinerary button.
            stack = new StackLayout { Padding = 10 };
            stack.Children.Add(headerLayout);
            stack.Children.Add(nameLayout);
            stack.Children.Add(descriptionLabel);

            //Gallery (events)
            thumbnails = new HVScrollGridView
            {
                ListOrientation = StackOrientation.Horizontal,
                IsVisible = false
            };
            // Opens the gallery page when a thumbnail is selected. The thumbnails are filled and
            // shown only for events.
            thumbnails.SelectedItemChanged += Thumbnails_SelectedItemChanged;

            //Info
            infoUtilGrid = new Grid { Padding = new Thickness(10, 5) };
            // Star widths 0.15 and 0.85 give the icon column about 15% of the width and the
            // content column the rest.
            infoUtilGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            infoUtilGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.85, GridUnitType.Star) });

            infoMainStacklayout = new StackLayout();
            // Further accordions (related events, reviews) are appended to this stack after the
            // grid.
            infoMainStacklayout.Children.Add(infoUtilGrid);

            mainStackLayout = new StackLayout();
            mainStackLayout.Children.Add(poiMap);
            mainStackLayout.Children.Add(stack);
            mainStackLayout.Children.Add(thumbnails);
            mainStackLayout.Children.Add(infoMainStacklayout);

            scroll = new ScrollView { Content = mainStackLayout };
            // Proportional bounds of (0, 0, 1, 1) with all flags make the scroll view fill the
            // whole absolute layout.
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);

            absLayout = new AbsoluteLayout();
            absLayout.Children.Add(scroll);

            // The toolbar icon is bound to heartToolbar. Tapping it opens the page of selected
            // items, or an alert when none are selected.
            ToolbarItem selectedToolbarItem = new ToolbarItem();
            selectedToolbarItem.SetBinding(ToolbarItem.IconImageSourceProperty, "heartToolbar");
            selectedToolbarItem.Clicked += SelectedToolbarItem_Clicked;
            ToolbarItems.Add(selectedToolbarItem);

            // The layout is handed to the page as mainLayout before the loading state is
            // requested.
            mainLayout = absLayout;
            setPageContent("loading");
        }

        /// <summary>
        /// double.ToString follows the current culture, which may write the decimal separator as a
        /// comma (45,07). The Replace turns it into 45.07 before Helper.getDoubleWithDot converts
        /// the text back. The pin is opened under the item's name with zoom 8.
        /// </summary>
        async void GestureRecognizerOpenNavigation_Tapped(object sender, EventArgs e)
        {
            string latitudeStr = latitude.ToString().Replace(",", ".");
            string longitudeStr = longitude.ToString().Replace(",", ".");
            await CrossMapsPlugin.Current.PinTo(poi.name, Helper.Helper.getDoubleWithDot(latitudeStr), Helper.Helper.getDoubleWithDot(longitudeStr), 8);


        }



        /// <summary>
        /// Hands the loaded item to swapPoiSelected on the view model. The heart image itself
        /// follows the binding to poi.heart_image.
        /// </summary>
        private void AddIcon_Clicked(object sender, EventArgs e)
        {


            poiEventViewModel.swapPoiSelected(poi);
        }



        /// <summary>
        /// The whole build runs only while poi is null, so returning from a pushed page does not
        /// rebuild the frame. setAudio and the loading box run on every appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            boxLoading.IsVisible = true;

            if (poi == null)
            {
                // Clears any pin left on the map before the item's pin is added.
                poiMap.Pins.Clear();
                if (type == CaltezaType.POI)
                {
                    // Place path. The heart state is read from
                    // applicationModel.PoiOrEventSelected: full when the item is already selected,
                    // empty otherwise.
                    poi = await CaltezaAPI.GetPoiDetail(id);
                    this.iconType.Text = poi.iconType;
                    if (poiEventViewModel.applicationModel.PoiOrEventSelected.Contains(poi))
                    {
                        poi.heart_image = "circle_heart_full.png";

                    }
                    else
                    {
                        poi.heart_image = "circle_heart_empty.png";

                    }

                    // The visit button is added after loading, below the description.
                    stack.Children.Add(visit);
                    // The pin, the map region and the address row exist only when the place has a
                    // geoposition. Without one, the map keeps no pin and no address row is added.
                    if (poi.geoposition != null)
                    {
                        Pin iconPoi = new Pin
                        {
                            Position = new Position(poi.geoposition.latitude, poi.geoposition.longitude),

                            Label = poi.name,
                            BindingContext = poi,
                            Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["AppBlue"])

                        };
                        poiMap.Pins.Add(iconPoi);

                        // Centres the map on the pin with a 0.2 km radius. The false argument
                        // moves the map without animation.
                        poiMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(poi.geoposition.latitude, poi.geoposition.longitude), Xamarin.Forms.GoogleMaps.Distance.FromKilometers(0.2)), false);


                        Label addres = new Label { Text = AppResources.ADDRESS,FontFamily = Helper.Helper.FindResource("OpenSansBold")};
                        Label addressdescription = new Label { Text = poi.geoposition.address };

                        // These coordinates are read later by the navigation tap handler.
                        latitude = poi.geoposition.latitude;
                        longitude = poi.geoposition.longitude;

                        addressdescription.GestureRecognizers.Add(gestureRecognizerOpenNavigation);

                        StackLayout addresStack = new StackLayout();
                        addresStack.Children.Add(addres);
                        addresStack.Children.Add(addressdescription);

                        Label openMapIcon = LayoutHelper.labelIcon("\uF5EB", 30, "AppBlue", "FontAwesomeSolid");
                        openMapIcon.GestureRecognizers.Add(gestureRecognizerOpenNavigation);
                        addresStack.Children.Add(openMapIcon);

                        // The address takes the next free grid row: position icon in column 0,
                        // text and map icon in column 1.
                        infoUtilGrid.Children.Add(iconPosition, 0, infoUtilIndex);
                        infoUtilGrid.Children.Add(addresStack, 1, infoUtilIndex);
                        infoUtilIndex++;
                    }



                    // The 360 button is added to the header tools only when the place has a
                    // photo360. Its handler passes that photo's id, title and path on.
                    if (poi.photo360 != null)
                    {
                        photo_360 = new ImageButton();
                        photo_360.Source = "circle_360.png";
                        photo_360.Clicked += Photo_360_Clicked;
                        toolsButtonsStack.Children.Add(photo_360);

                    }




                }
                else
                {
                    // Event path. The EventOccurrence is kept both as model, for its linked place,
                    // and as poi, for everything shared with places.
                    EventOccurrence model = await CaltezaAPI.GetEventDetail(id);
                    poi = model;
                    if (poiEventViewModel.applicationModel.PoiOrEventSelected.Contains(poi))
                    {
                        poi.heart_image = "circle_heart_full.png";

                    }
                    else
                    {
                        poi.heart_image = "circle_heart_empty.png";

                    }
                    this.iconType.Text = poi.iconType;

                    stack.Children.Add(visit);
                    // When the event is linked to a place with a geoposition, that place's
                    // position and address are used, with an orange marker. Only otherwise is the
                    // event's own geoposition used.
                    if (model.poi != null && model.poi.geoposition != null)
                    {
                        Pin iconPoi = new Pin
                        {
                            Position = new Position(model.poi.geoposition.latitude, model.poi.geoposition.longitude),

                            Label = poi.name,
                            BindingContext = poi,
                            Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["AppOrange"])

                        };
                        poiMap.Pins.Add(iconPoi);

                        poiMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(model.poi.geoposition.latitude, model.poi.geoposition.longitude), Xamarin.Forms.GoogleMaps.Distance.FromKilometers(0.2)), false);
                        Label addres = new Label { Text = AppResources.ADDRESS, FontAttributes = FontAttributes.Bold };
                        Label addressdescription = new Label { Text = model.poi.geoposition.address, FontAttributes = FontAttributes.Italic };

                        addressdescription.GestureRecognizers.Add(gestureRecognizerOpenNavigation);


                        // These coordinates are read later by the navigation tap handler.
                        latitude = model.poi.geoposition.latitude;
                        longitude = model.poi.geoposition.longitude;

                        StackLayout addresStack = new StackLayout();
                        addresStack.Children.Add(addres);
                        addresStack.Children.Add(addressdescription);

                        Label openMapIcon = LayoutHelper.labelIcon("\uF5EB", 30, "AppBlue", "FontAwesomeSolid");
                        openMapIcon.GestureRecognizers.Add(gestureRecognizerOpenNavigation);
                        addresStack.Children.Add(openMapIcon);

                        infoUtilGrid.Children.Add(iconPosition, 0, infoUtilIndex);
                        infoUtilGrid.Children.Add(addresStack, 1, infoUtilIndex);
                        infoUtilIndex++;

                    }
                    else if (poi.geoposition != null)
                    {
                        // Without a linked place, the event's own geoposition is used and the pin
                        // gets the default marker; with neither, no pin and no address are shown.
                        poiMap.Pins.Add(new Pin
                        {
                            Position = new Position(poi.geoposition.latitude, poi.geoposition.longitude),

                            Label = poi.name,
                            BindingContext = poi
                        });

                        poiMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(poi.geoposition.latitude, poi.geoposition.longitude), Xamarin.Forms.GoogleMaps.Distance.FromKilometers(0.2)), false);
                        Label addres = new Label { Text = AppResources.ADDRESS, FontAttributes = FontAttributes.Bold };
                        Label addressdescription = new Label { Text = poi.geoposition.address, FontAttributes = FontAttributes.Italic };

                        latitude = poi.geoposition.latitude;
                        longitude = poi.geoposition.longitude;

                        addressdescription.GestureRecognizers.Add(gestureRecognizerOpenNavigation);

                        StackLayout addresStack = new StackLayout();
                        addresStack.Children.Add(addres);
                        addresStack.Children.Add(addressdescription);

                        Label openMapIcon = LayoutHelper.labelIcon("\uF5EB", 30, "AppBlue", "FontAwesomeSolid");
                        openMapIcon.GestureRecognizers.Add(gestureRecognizerOpenNavigation);
                        addresStack.Children.Add(openMapIcon);

                        infoUtilGrid.Children.Add(iconPosition, 0, infoUtilIndex);
                        infoUtilGrid.Children.Add(addresStack, 1, infoUtilIndex);
                        infoUtilIndex++;
                    }

                    // The gallery is built only for events, from poi.Images. The horizontal
                    // thumbnail list is bound to the gallery's Items and then made visible.
                    imageGallery = new ImageGalleryViewModel(poi.Images);
                    thumbnails.ItemTemplate = ThumbnailDataTemplate.getThumbnailDataTemplate("hv");
                    thumbnails.BindingContext = imageGallery;
                    thumbnails.SetBinding(HVScrollGridView.ItemsSourceProperty, "Items");
                    thumbnails.IsVisible = true;
                }


                //set Title
                poiEventViewModel.poi = poi;
                this.Title = poi.name;
                // The page title keeps the name as it is; the label in the page shows it in upper
                // case.
                this.nameLabel.Text = poi.name.ToUpper();




                // Description choice: short_description first; otherwise the full description with
                // HTML removed and cut to MaxLength; otherwise "Nessuna descrizione". When there
                // are no contents at all, the label stays empty.
                if (poi.Contents != null && poi.Contents.Count > 0)
                {
                    if (poi.Contents[0].short_description != null)
                    {
                        this.descriptionLabel.Text = poi.Contents[0].short_description;
                    }
                    else
                    if (poi.Contents[0].description != null)
                    {
                        // For example, a stripped text of 180 characters is cut to its first 150;
                        // one of 90 is shown whole.
                        string description = LayoutHelper.removeHtmlTag(poi.Contents[0].description);

                        if (description.Length > MaxLength)
                        {
                            descriptionLabel.Text = description.Substring(0, MaxLength);
                        }
                        else
                        descriptionLabel.Text = description;
                    }
                    else
                    {
                        this.descriptionLabel.Text = "Nessuna descrizione";
                    }
                }


                // Info sections for places, added in this order: normal openings, special
                // openings, contacts, itinerary button, related events, reviews.
                if (type == CaltezaType.POI)
                {
                    // The cast holds because the place branch above loaded poi through
                    // GetPoiDetail.
                    Poi p = (Poi)poi;
                    if (p.normalopening != null && p.normalopening.Count > 0)
                    {
                        setNormalOpening(p.normalopening);
                    }

                    if (p.specialopening != null && p.specialopening.Count > 0)
                    {
                        setSpecialOpening(p.specialopening);
                    }

                    if (p.contacts != null && p.contacts.Count > 0)
                    {
                        setContact(p.contacts);
                    }

                    // The itinerary button goes into the text stack below the visit button. It
                    // opens the list of the place's buildings.
                    if (p.hasAdjacency())
                    {
                        Button itinerary = new Button
                        {
                            TextColor = Color.White,
                            BackgroundColor = Color.Green,
                            Text = AppResources.ITINERARY_BTN_TEXT,
                            Padding = new Thickness(5, 10)
                        };

                        itinerary.Clicked += async (sender, e) =>
                        {
                            await Navigation.PushAsync(new StructureElementList<Building>(p.buildings, StructureElementType.BUILDING, true, null));
                        };
                        stack.Children.Add(itinerary);
                    }
                    // Related events get their own accordion, placed after the info grid and
                    // before the review accordion.
                    if (p.events != null && p.events.Count > 0)
                    {
                        loadRelatedEvent(p.events);
                    }


                    // Review section. It holds the "write a review" button, a form that is hidden
                    // until Review_Clicked opens it, and the list of existing reviews.
                    Accordion accordionReview = LayoutHelper.createAccordion("L'OPINIONE DEGLI UTENTI");
                    accordionReview.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "AppBlue", "FontAwesomeSolid");

                    StackLayout stackAccordion = new StackLayout();
                    accordionReview.AccordionContentView = stackAccordion;
                    this.infoMainStacklayout.Children.Add(accordionReview);


                    review = new Button { Text = "Lascia la tua opinione", HorizontalOptions = LayoutOptions.Center };
                    review.Clicked += Review_Clicked;
                    stackAccordion.Children.Add(review);
                    // The button and the form are shown or hidden by the view model's
                    // buttonWriteReviewVisibility and writeReviewVisibility, which Review_Clicked
                    // sets.
                    review.SetBinding(Button.IsVisibleProperty, "buttonWriteReviewVisibility");

                    StackLayout insertReviewStack = new StackLayout();
                    insertReviewStack.SetBinding(StackLayout.IsVisibleProperty, "writeReviewVisibility");

                    ValutationGrid insertValutation = new ValutationGrid();
                    // The star grid receives the view model and is bound to valutation, so an
                    // existing rating loaded by Review_Clicked appears in it.
                    insertValutation.setPoiEventViewModel(poiEventViewModel);
                    insertValutation.SetBinding(ValutationGrid.ValutationProperty, "valutation");
                    insertValutation.setEditable(true);
                    insertValutation.HeightRequest = App.ScreenHeight * 0.05;
                    insertReviewStack.Children.Add(insertValutation);


                    Entry entry = new Entry
                    {
                        ClearButtonVisibility = ClearButtonVisibility.WhileEditing
                    };

                    // Entry.Text binds two-way by default, so the typed review reaches
                    // myReviewContent in the view model.
                    entry.SetBinding(Entry.TextProperty, "myReviewContent");
                    insertReviewStack.Children.Add(entry);

                    stackAccordion.Children.Add(insertReviewStack);
                    Button addNewReview = new Button { Text = "Invia la recensione", HorizontalOptions = LayoutOptions.Center };
                    addNewReview.Clicked += SendReview_Clicked;
                    insertReviewStack.Children.Add(addNewReview);

                    // Reviews are fetched and listed; with no rating yet the section also shows a
                    // no-reviews message until a review is sent. The star value is shown in the
                    // header grid in both cases.
                    {
                        // getReviews is started here, and the list shows whatever reviews.data
                        // holds through its binding. Tapping a review opens its extended page.
                        poiEventViewModel.getReviews();
                        ListView reviewList = new ListView
                        {
                            RowHeight = App.ScreenHeight / 5,
                            SeparatorVisibility = SeparatorVisibility.None

                        };

                        reviewList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "reviews.data");
                        reviewList.ItemTemplate = new ReviewDataTemplate(this).getReviewDataTemplate();

                        reviewList.ItemTapped += ListViewReviews_ItemTapped;
                        stackAccordion.Children.Add(reviewList);
                        // The header stars show the item's star value.
                        valutation.Valutation = p.star;
                    }
                    // A zero star value is taken as "no reviews yet". The message label is kept in
                    // a field so that SendReview_Clicked can hide it after a send.
                    if (p.star == 0)
                    {
                        noReviewMesage = new Label { Text = "Non ci sono recensioni" };
                        stackAccordion.Padding = new Thickness(10);
                        stackAccordion.BackgroundColor = Color.White;
                        stackAccordion.Children.Add(noReviewMesage);
                    }


                }
                else
                {
                    // Info sections for events: the same opening, contact and review sections as
                    // places, without itinerary or related events. This review list keeps its
                    // default separators and the rating grid has no height request.
                    EventOccurrence s = (EventOccurrence)poi;

                    if (s.normalopening != null && s.normalopening.Count > 0)
                    {
                        setNormalOpening(s.normalopening);
                    }

                    if (s.specialopening != null && s.specialopening.Count > 0)
                    {
                        setSpecialOpening(s.specialopening);
                    }

                    if (s.contacts != null && s.contacts.Count > 0)
                    {
                        setContact(s.contacts);
                    }

                    Accordion accordionReview = LayoutHelper.createAccordion("L'OPINIONE DEGLI UTENTI");
                    accordionReview.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "AppBlue", "FontAwesomeSolid");

                    StackLayout stackAccordion = new StackLayout();
                    accordionReview.AccordionContentView = stackAccordion;
                    this.infoMainStacklayout.Children.Add(accordionReview);

                    review = new Button { Text = "Lascia la tua opinione", HorizontalOptions = LayoutOptions.Center };
                    review.Clicked += Review_Clicked;
                    stackAccordion.Children.Add(review);
                    review.SetBinding(Button.IsVisibleProperty, "buttonWriteReviewVisibility");

                    StackLayout insertReviewStack = new StackLayout();
                    insertReviewStack.SetBinding(StackLayout.IsVisibleProperty, "writeReviewVisibility");

                    ValutationGrid insertValutation = new ValutationGrid();
                    insertValutation.SetBinding(ValutationGrid.ValutationProperty, "valutation");
                    insertValutation.setPoiEventViewModel(poiEventViewModel);
                    insertValutation.setEditable(true);
                    insertReviewStack.Children.Add(insertValutation);


                    Entry entry = new Entry();
                    entry.SetBinding(Entry.TextProperty, "myReviewContent");
                    insertReviewStack.Children.Add(entry);


                    stackAccordion.Children.Add(insertReviewStack);
                    Button addNewReview = new Button { Text = "Invia la recensione", HorizontalOptions = LayoutOptions.Center };
                    addNewReview.Clicked += SendReview_Clicked;
                    insertReviewStack.Children.Add(addNewReview);

                    {
                        poiEventViewModel.getReviews();
                        ListView reviewList = new ListView
                        {
                            RowHeight = App.ScreenHeight / 5
                        };

                        reviewList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "reviews.data");
                        reviewList.ItemTemplate = new ReviewDataTemplate(this).getReviewDataTemplate();

                        reviewList.ItemTapped += ListViewReviews_ItemTapped;
                        stackAccordion.Children.Add(reviewList);
                        valutation.Valutation = s.star;
                    }
                    if (s.star == 0)
                    {
                        noReviewMesage = new Label { Text = "Non ci sono recensioni" };
                        stackAccordion.Padding = new Thickness(10);
                        stackAccordion.BackgroundColor = Color.White;
                        stackAccordion.Children.Add(noReviewMesage);
                    }
                }
            }


            // Runs on every appearance, which re-attaches the MediaItemFinished handler that
            // OnDisappearing removed.
            setAudio();
            boxLoading.IsVisible = false;


        }

        /// <summary>
        /// Called after a successful login. It hides the login view and runs Review_Clicked again,
        /// so the review form opens straight away.
        /// </summary>
        protected override async void loginSuccess()
        {
            boxLoading.IsVisible = true;
            loginScrollView.IsVisible = false;
            Review_Clicked(null, null);

            boxLoading.IsVisible = false;

        }

        /// <summary>
        /// After a failed login, an alert explains that reviews need a login, then the login view
        /// is hidden.
        /// </summary>
        protected override async void loginFailed()
        {

            await DisplayAlert("Login Fallito", "Non puoi lasciare recensioni se non effettui il login", "OK");
            loginScrollView.IsVisible = false;

        }

        /// <summary>
        /// isOpenInfoPage is set before a page is pushed, so OnDisappearing treats this as moving
        /// deeper into the same visit and does not log it as ended.
        /// </summary>
        async void Visit_Clicked(object sender, EventArgs e)
        {
            boxLoading.IsVisible = true;

            // A place opens its structure page by id. An event opens its full description, with
            // HTML removed, under its upper-case name.
            if (type.Equals(CaltezaType.POI))
            {
                isOpenInfoPage = true;
                await Navigation.PushAsync(new StructureBasePage(CaltezaType.POI, poi.id));
            }
            else
             if (poi.Contents != null && poi.Contents.Count > 0)
            {
                isOpenInfoPage = true;
                Label descr = new Label { FontSize = 16, FontFamily = Helper.Helper.FindResource("OpenSansRegular"), Text = LayoutHelper.removeHtmlTag(poi.Contents[0].description) };
                Label title = new Label { FontSize = 16, FontFamily = Helper.Helper.FindResource("OpenSansSemiBold") } ;
                title.TextColor = (Color)Application.Current.Resources["Primary"];
                title.Text = poi.name.ToUpper();
                await Navigation.PushAsync(new DescriptionEventPage(title, descr));

            }
            



            boxLoading.IsVisible = false;
        }

        /// <summary>
        /// Without authentication, performLogin is started with the application model, and
        /// loginSuccess or loginFailed continue from there. With authentication, the user's own
        /// review is fetched with the auth token.
        /// </summary>
        async void Review_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!poiEventViewModel.applicationModel.authenticated)
            {
                performLogin(poiEventViewModel.applicationModel);
            }
            else
            {
                boxLoading.IsVisible = true;
                Review myReview = await CaltezaAPI.GetMyReview(id, type, poiEventViewModel.applicationModel.auth.token);

                // An existing review is loaded into the form in edit mode: updateReview is true,
                // its text, rating and id are kept, and the write button is hidden.
                if (myReview != null)
                {
                    poiEventViewModel.updateReview = true;
                    poiEventViewModel.writeReviewVisibility = true;
                    poiEventViewModel.myReviewContent = myReview.content;
                    poiEventViewModel.valutation = myReview.feedback;
                    poiEventViewModel.buttonWriteReviewVisibility = false;
                    poiEventViewModel.myReviewId = myReview.id;
                }
                else
                {
                    // With no review yet, the form opens empty with a starting rating of 1, and
                    // updateReview is false.
                    poiEventViewModel.updateReview = false;
                    poiEventViewModel.writeReviewVisibility = true;
                    poiEventViewModel.myReviewContent = "";
                    poiEventViewModel.valutation = 1;
                    poiEventViewModel.buttonWriteReviewVisibility = false;
                }

                boxLoading.IsVisible = false;
            }
        }

        /// <summary>
        /// The review is sent only when authenticated. After the send, a "no reviews" message, if
        /// one was created, is hidden.
        /// </summary>
        async void SendReview_Clicked(System.Object sender, System.EventArgs e)
        {
            boxLoading.IsVisible = true;
            if (poiEventViewModel.applicationModel.authenticated)
            {
                await poiEventViewModel.sendMyReview();
                if (noReviewMesage != null) noReviewMesage.IsVisible = false;
            }
            boxLoading.IsVisible = false;
        }

        private async void Photo_360_Clicked(object sender, EventArgs e)
        {
            // Pushes the 360 page with the photo's id, title and path. The flag keeps this from
            // ending the logged visit.
            isOpenInfoPage = true;
            await Navigation.PushAsync(new Photo360Page(poi.photo360.id, poi.photo360.title, poi.photo360.path));
        }

        async void ListViewReviews_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            isOpenInfoPage = true;
            if (e.Item == null)
                return;

            boxLoading.IsVisible = true;

            // Only Review items open the extended review page; any other item type only shows and
            // hides the loading box.
            if (e.Item.GetType() == typeof(Review))
            {
                ReviewViewModel toReview = new ReviewViewModel((Review)e.Item);
                await Navigation.PushAsync(new ExtendedReviewPage(toReview));
            }



            boxLoading.IsVisible = false;
        }

        /// <summary>
        /// Audio is always stopped when the page goes away. The visit is logged only when the page
        /// is really left, not when another page was pushed on top (isOpenInfoPage), and only the
        /// first time. From 5 logged visits on, the batch is checked out and sent; a failure is
        /// written to the console, and the batch goes again with the next logged visit.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            audioStop();
            // Removes the handler that setAudio attached, so it is not added twice when the page
            // appears again.
            CrossMediaManager.Current.MediaItemFinished -= Current_MediaItemFinished;

            if (isOpenInfoPage)
            {
                // Clears the flag after a pushed page, so that the next real exit is logged.
                isOpenInfoPage = false;
            }
            else
            {
                try
                {
                    // A page left for real once more (back from another tab) keeps its first end.
                    if (action.time_end == null)
                    {
                        action.setTimeEnd();

                        App.logUserAction.actions.Add(action);
                    }
                    // sendLog empties the list; a batch that failed to go stays and is sent again.
                    if (App.logUserAction.actions.Count >= 5)
                    {
                        boxLoading.IsVisible = true;
                        // The batch is checked out before sendLog, and the loading box covers the
                        // send.
                        App.logUserAction.setCheckout();
                        await App.logUserAction.sendLog();
                        boxLoading.IsVisible = false;
                    }
                }
                catch (Exception e)
                {
                    // A failure only hides the loading box and writes the message. The actions
                    // stay in the list for the next attempt.
                    boxLoading.IsVisible = false;
                    Console.WriteLine(e.Message);
                }
            }



        }

        /// <summary>
        /// With nothing selected, an alert is shown. Otherwise the selected items page is pushed as
        /// part of this visit.
        /// </summary>
        async void SelectedToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!poiEventViewModel.selectedPois)
            {
                await DisplayAlert("", "Non hai ancora selezionato nessun punto di interesse", "OK");
            }
            else
            {
               isOpenInfoPage = true;
               await Navigation.PushAsync(new SelectedPoiPage());
            }
        }


        async void Thumbnails_SelectedItemChanged(object sender, EventArgs e)
        {
            // A null selection is ignored, such as when the selection is cleared.
            if (thumbnails.SelectedItem == null)
                return;
            isOpenInfoPage = true;

            // The gallery opens as a modal page, starting from the tapped thumbnail.
            await Navigation.PushModalAsync(new ImageGalleryPage(imageGallery, thumbnails.SelectedItem));
        }


        /// <summary>
        /// The audio button is shown only when the first content entry has audio. The finished
        /// handler is attached on each appearance and removed when the page disappears.
        /// </summary>
        private void setAudio()
        {

            if (poi.Contents != null && poi.Contents.Count > 0)
            {
                if (poi.Contents[0].audio != null)
                {
                    audio.IsVisible = true;
                    audio.Source = "circle_audio_on.png";
                    CrossMediaManager.Current.MediaItemFinished += Current_MediaItemFinished;
                }
            }
        }

        /// <summary>
        /// When a media item ends, the button returns to its idle state through audioStop.
        /// </summary>
        private void Current_MediaItemFinished(object sender, MediaItemEventArgs e)
        {
            audioStop();
        }

        /// <summary>
        /// Toggles playback of the first content entry's audio path. While playing, the button
        /// shows circle_audio_off.png.
        /// </summary>
        async void Audio_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!isInPlaying)
            {
                try
                {
                    // The state and the icon change before the await, so the button shows the new
                    // state at once. A failed Play resets both.
                    isInPlaying = true;
                    audio.Source = "circle_audio_off.png";
                    string path = poi.Contents[0].audio.path;
                    await CrossMediaManager.Current.Play(path);



                }
                catch (Exception ex)
                {
                    isInPlaying = false;
                    audio.Source = "circle_audio_on.png";
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                // The stop branch resets the state and icon first; when Stop throws, it is called
                // once more before the message is written.
                try
                {
                    isInPlaying = false;
                    audio.Source = "circle_audio_on.png";
                    await CrossMediaManager.Current.Stop();
                }
                catch (Exception ex)
                {
                    isInPlaying = false;
                    audio.Source = "circle_audio_on.png";
                    await CrossMediaManager.Current.Stop();
                    Console.WriteLine(ex.Message);
                }
            }

        }

        /// <summary>
        /// Stops only when the media manager reports playing, then resets the flag and the icon. On
        /// an exception it resets them anyway and calls Stop again.
        /// </summary>
        private async void audioStop()
        {
            try
            {
                if (CrossMediaManager.Current.IsPlaying())
                {
                    await CrossMediaManager.Current.Stop();
                    isInPlaying = false;
                    audio.Source = "circle_audio_on.png";

                }
            }
            catch (Exception ex)
            {
                isInPlaying = false;
                audio.Source = "circle_audio_on.png";
                await CrossMediaManager.Current.Stop();
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Adds one grid row with the heading and, for each opening, its name, its day range and
        /// its hours as HH:mm.
        /// </summary>
        private void setNormalOpening(List<Opening> normalOpenings)
        {

            StackLayout openingTimeStack = new StackLayout();
            Label openingTime = new Label { Text = AppResources.OPENINGTIME,FontFamily = Helper.Helper.FindResource("OpenSansBold") };
            openingTimeStack.Children.Add(openingTime);
            // The calendar icon marks the opening-hours row.
            infoUtilGrid.Children.Add(iconCalendar, 0, infoUtilIndex);
            infoUtilGrid.Children.Add(openingTimeStack, 1, infoUtilIndex);
            infoUtilIndex++;

            foreach (Opening day in normalOpenings)
            {
                Label jour = new Label
                {
                    Text = day.name,
                    FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                };
                openingTimeStack.Children.Add(jour);

                Label days = new Label
                {
                    Text = "DA: " + day.day_from + " A: " + day.day_to
                };
                openingTimeStack.Children.Add(days);

                // When the values are DateTime, the label reads like "09:30 - 18:00".
                Label jourOpening = new Label
                {
                    Text = string.Format("{0:HH:mm}", day.time_from_formatted) + " - " + string.Format("{0:HH:mm}", day.time_to_formatted)


                };
                openingTimeStack.Children.Add(jourOpening);
            }

        }

        /// <summary>
        /// Adds one grid row with the warning icon. For each special opening it shows the name, the
        /// range as dd/MM/yyyy HH:mm, and the type's name in the type's colour.
        /// </summary>
        private void setSpecialOpening(List<SpecialOpening> specialOpenings)
        {
            StackLayout openingTimeStack = new StackLayout();
            Label openingTime = new Label { Text = AppResources.SPECIALOPENING, FontFamily = Helper.Helper.FindResource("OpenSansBold") };
            openingTimeStack.Children.Add(openingTime);
            infoUtilGrid.Children.Add(iconWarning, 0, infoUtilIndex);
            infoUtilGrid.Children.Add(openingTimeStack, 1, infoUtilIndex);
            infoUtilIndex++;

            foreach (SpecialOpening jour in specialOpenings)
            {
                Label specialday = new Label
                {
                    Text = jour.name,
                    FontFamily = Helper.Helper.FindResource("OpenSansSemiBold")
                };
                openingTimeStack.Children.Add(specialday);

                Label dateRangeLabel = new Label
                {
                    Text = "DAL: " + string.Format("{0:dd/MM/yyyy HH:mm}", jour.date_from) +
                           " AL:" + string.Format("{0:dd/MM/yyyy HH:mm}", jour.date_to)
                };
                Label typeLabel = new Label
                {
                    Text = jour.Type.name,
                    TextColor = jour.Type.color
                };

                openingTimeStack.Children.Add(dateRangeLabel);
                openingTimeStack.Children.Add(typeLabel);
            }

        }

        /// <summary>
        /// Adds one grid row with the contact icon. For each contact it shows phone, mail and web,
        /// in that order. A null field leaves only its prefix, such as "Mail: ".
        /// </summary>
        private void setContact(List<Contact> contacts)
        {

            StackLayout contactStack = new StackLayout();
            Label contact = new Label { Text = AppResources.CONTACT, FontFamily = Helper.Helper.FindResource("OpenSansBold") };
            contactStack.Children.Add(contact);
            infoUtilGrid.Children.Add(iconContact, 0, infoUtilIndex);
            infoUtilGrid.Children.Add(contactStack, 1, infoUtilIndex);
            infoUtilIndex++;

            foreach (Contact c in contacts)
            {
                Label mail = new Label
                {
                    Text = "Mail: " + c.email
                };
                Label telephone = new Label
                {
                    Text = "Phone: " + c.phone
                };

                Label web = new Label
                {
                    Text = "Web: " + c.website
                };
                contactStack.Children.Add(telephone);
                contactStack.Children.Add(mail);
                contactStack.Children.Add(web);
            }



        }

        /// <summary>
        /// Puts the events in a list inside a "EVENTI CORRELATI" accordion, added to the info stack
        /// after the grid. Each row is 1/5 of the screen high.
        /// </summary>
        private void loadRelatedEvent(List<EventOccurrence> events)
        {

            Accordion relatedEventAccordion = LayoutHelper.createAccordion("EVENTI CORRELATI");
            relatedEventAccordion.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "AppBlue", "FontAwesomeSolid");


            infoMainStacklayout.Children.Add(relatedEventAccordion);

            StackLayout stackAccordion = new StackLayout();
            relatedEventAccordion.AccordionContentView = stackAccordion;



            ListView eventListView = new ListView();
            eventListView.RowHeight = App.ScreenHeight / 5;
            eventListView.ItemsSource = events;
            eventListView.ItemTemplate = new EventInPoiTemplate().template;
            eventListView.ItemTapped += EventListView_ItemTapped;

            stackAccordion.Children.Add(eventListView);
        }

        /// <summary>
        /// A tapped event opens a new detail page of type EVENT for its id. That page loads the
        /// event on its own first appearance.
        /// </summary>
        private async void EventListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            boxLoading.IsVisible = true;

            EventOccurrence selectedEvent = (EventOccurrence)e.Item;

            await Navigation.PushAsync(new PoiEventPage(selectedEvent.id, CaltezaType.EVENT));
            boxLoading.IsVisible = false;
        }

        /// <summary>
        /// Creates each info icon once, aligned to the top of its grid row. OnAppearing and the
        /// section builders place them in column 0.
        /// </summary>
        private void defineIcon()
        {

            iconPosition = LayoutHelper.labelIcon("\uF3C5", 30, "AppBlue", "FontAwesomeSolid");
            iconPosition.VerticalOptions = LayoutOptions.Start;

            iconCalendar = LayoutHelper.labelIcon("\uF073", 30, "AppBlue", "FontAwesomeSolid");
            iconCalendar.VerticalOptions = LayoutOptions.Start;

            iconContact = LayoutHelper.labelIcon("\uF0E0", 30, "AppBlue", "FontAwesomeSolid");
            iconContact.VerticalOptions = LayoutOptions.Start;

            iconSite = LayoutHelper.labelIcon("\uF57D", 30, "AppBlue", "FontAwesomeSolid");
            iconSite.VerticalOptions = LayoutOptions.Start;

            iconWarning = LayoutHelper.labelIcon("\uF06A", 30, "AppBlue", "FontAwesomeSolid");
            iconWarning.VerticalOptions = LayoutOptions.Start;



        }
    }
}

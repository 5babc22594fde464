/*
 * Builds the form that starts either an itinerary or a tour plan, chosen by the constructor's
 * flag. Its controls bind to a StartCreationViewModel that each page instance creates. Both modes
 * show a title, a subtitle and a name entry. An itinerary then asks for departure and arrival
 * days, while a tour plan also asks for times and for departure and arrival places picked on a
 * map. Map clicks place a departure pin first and an arrival pin second, and the create button has
 * the view model save before pushing the page for the chosen mode.
 */
using CalteZa.Helper;
using CalteZa.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CalteZa.Views
{
    public class StartCreationPage: BasePage
    {
        StartCreationViewModel viewModel;

        /// <summary>
        /// Set once at construction, this flag decides both which fields are built and which page
        /// CreateButton_Clicked opens.
        /// </summary>
        bool isItinerary;
        ListView departureList;
        ListView arrivalList;
        Pin departurePin;
        Pin arrivalPin;
        StackLayout stack;
        ScrollView scroll;
        Map map;

        public StartCreationPage(bool isItinerary)
        {
            Title = "CREA";
            this.isItinerary = isItinerary;
            // The view model gets the same flag, and the entries and pickers below bind to its
            // properties by name.
            viewModel = new StartCreationViewModel(isItinerary);
            stack = new StackLayout
            {
                Padding= new Thickness(20,0,20,20),
                Spacing=20
            };
            this.BindingContext = viewModel;


            if (isItinerary)
            {
                //JUST TITLE SUBTITLE AND INPUT TEXT
                var stackTitle = new StackLayout
                {
                    Padding = new Thickness(20,30,20,40)
                };

                var labelTitle = new Label { Text = AppResources.CREATE_ITINERARY,
                    FontFamily= Helper.Helper.FindResource("OpenSansSemiBold"),
                    FontSize =30,


                    HorizontalTextAlignment= TextAlignment.Center
                };

                var labelSubtitle = new Label
                {
                    Text = AppResources.CREATION_ITINERARY_SUBTITLE,
                    FontSize =25,
                    FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                stackTitle.Children.Add(labelTitle);
                stackTitle.Children.Add(labelSubtitle);
                stack.Children.Add(stackTitle);

                var titleEntry = new Entry {Placeholder="Nome Itinerario", PlaceholderColor = (Color)Application.Current.Resources["AppOrange"],TextColor=Color.Black };
                titleEntry.SetBinding(Entry.TextProperty, "name");
                stack.Children.Add(titleEntry);




                createViewForItinerary();
            }

            else
            {
                var stackTitle = new StackLayout
                {
                    Padding = new Thickness(20, 30, 20, 40)
                };

                var labelTitle = new Label
                {
                    Text = AppResources.CREATION_TOURPLAN_TITLE,
                    FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                    FontSize = 30,


                    HorizontalTextAlignment = TextAlignment.Center
                };

                var labelSubtitle = new Label
                {
                    Text = AppResources.CREATION_TOURPLAN_SUBTITLE,
                    FontSize = 25,
                    FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                stackTitle.Children.Add(labelTitle);
                stackTitle.Children.Add(labelSubtitle);
                stack.Children.Add(stackTitle);

                var tourplanEntry = new Entry { Placeholder = "Nome tour", PlaceholderColor = (Color)Application.Current.Resources["AppOrange"], TextColor = Color.Black };
                tourplanEntry.SetBinding(Entry.TextProperty, "name");
                stack.Children.Add(tourplanEntry);

                createViewForTourplan();
            }

            
            

            var buttonCreate = new Button
            {
                Text = "CREA"
            };

            buttonCreate.Clicked += CreateButton_Clicked;
            // IsEnabled follows the view model's createButtonEnabled, so the view model decides
            // when creation is allowed.
            buttonCreate.SetBinding(Button.IsEnabledProperty, "createButtonEnabled");
            stack.Children.Add(buttonCreate);



            // The form is wrapped in a ScrollView, which bounds of 0,0,1,1 with all flags stretch
            // over the whole absolute layout. The assembled layout is stored in mainLayout before
            // setPageContent runs.
            scroll = new ScrollView
            {
                Content = stack
            };
            
            mainLayout = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0,0,1,1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
            ((AbsoluteLayout)mainLayout).Children.Add(scroll);


            setPageContent("loading");
        }

        private void createViewForItinerary()
        {
            var departureLabel = new Label { Text = AppResources.SELECT_DEPARTURE_DAY };
            stack.Children.Add(departureLabel);


            // MinimumDate is read from DateTime.Now once, here, so the departure day cannot be
            // earlier than the moment the page was built.
            var dayEntry = new DatePicker { HeightRequest = 50, MinimumDate = DateTime.Now, Format = "dd-MM-yyyy" };
            dayEntry.SetBinding(DatePicker.DateProperty, "departureDate");
            stack.Children.Add(dayEntry);

            var arrivalLabel = new Label { Text = AppResources.SELECT_ARRIVAL_DAY };
            stack.Children.Add(arrivalLabel);


            var dayEntryArrival = new DatePicker { HeightRequest = 50, Format = "dd-MM-yyyy" };
            // The arrival picker's lower bound follows departureDate and its upper bound follows
            // maxDepartureDate, so it only offers days from the chosen departure up to that limit.
            // For example, a departure on day 10 and a limit on day 15 allow arrival days 10 to
            // 15.
            dayEntryArrival.SetBinding(DatePicker.MinimumDateProperty, "departureDate");
            dayEntryArrival.SetBinding(DatePicker.MaximumDateProperty, "maxDepartureDate");
            dayEntryArrival.SetBinding(DatePicker.DateProperty, "arrivalDate");
            stack.Children.Add(dayEntryArrival);
        }

        /// <summary>
        /// Builds the tour plan fields: a day and a time picker each for departure and arrival,
        /// then a map below them for marking the two places.
        /// </summary>
        private void createViewForTourplan()
        {
            var departureLabel = new Label { Text = AppResources.SELECT_DEPARTURE_DAY_TOUR };
            stack.Children.Add(departureLabel);
            var dayEntry = new DatePicker { MinimumDate = DateTime.Now, Format = "dd-MM-yyyy", HeightRequest = 50 };
            dayEntry.SetBinding(DatePicker.DateProperty, "departureDate");
            stack.Children.Add(dayEntry);

     
            var departureTimeLabel = new Label { Text = AppResources.SELECT_DEPARTURE_TIME_TOUR };
            stack.Children.Add(departureTimeLabel);
            var timeEntry = new TimePicker { };
            timeEntry.SetBinding(TimePicker.TimeProperty, "departureTime");
            timeEntry.HeightRequest = 50;
            stack.Children.Add(timeEntry);

            var arrivalLabel = new Label { Text = AppResources.SELECT_ARRIVAL_DAY_TOUR };
            stack.Children.Add(arrivalLabel);
            var dayEntryArrival = new DatePicker {};
            // This picker uses the same bounds as the itinerary arrival picker: no earlier than
            // departureDate and no later than maxDepartureDate.
            dayEntryArrival.SetBinding(DatePicker.MinimumDateProperty, "departureDate");
            dayEntryArrival.SetBinding(DatePicker.DateProperty, "arrivalDate");
            dayEntryArrival.SetBinding(DatePicker.MaximumDateProperty, "maxDepartureDate");
            dayEntryArrival.Format = "dd-MM-yyyy";
            dayEntryArrival.HeightRequest = 50;
            stack.Children.Add(dayEntryArrival);

            var arrivalTimeLabel = new Label { Text = AppResources.SELECT_ARRIVAL_TIME_TOUR };
            stack.Children.Add(arrivalTimeLabel);
            var timeEntryArrival = new TimePicker { };
            timeEntryArrival.SetBinding(TimePicker.TimeProperty, "arrivalTime");
            timeEntryArrival.HeightRequest = 50;
            AbsoluteLayout.SetLayoutBounds(timeEntryArrival, new Rectangle(0.5, 0.2, 0.5, 0.1));
            AbsoluteLayout.SetLayoutFlags(timeEntryArrival, AbsoluteLayoutFlags.All);
            stack.Children.Add(timeEntryArrival);

            var locationDepartureLabel = new Label { Text = AppResources.SELECT_DEPARTURE_PLACE};
            stack.Children.Add(locationDepartureLabel);




            map = new Map
            {
                MapType = MapType.Street,
            };




            // The map opens without animation on a fixed center with a 20 km radius, before any
            // pin exists.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(39.284444, 16.383965), Distance.FromKilometers(20)), false);


            // Pins are not added to the map here; Map_MapClicked adds each one on the click that
            // places it. Each pin gets the view model as its binding context directly, so its
            // IsVisible binding resolves against the view model.
            departurePin = new Pin()
            {
                Label = "Partenza",
                BindingContext = viewModel
            };
            departurePin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["DeparturePinColor"]);

            departurePin.SetBinding(Pin.IsVisibleProperty, "departurePinVisibility");
            departurePin.IsDraggable = true;

            arrivalPin = new Pin()
            {
                Label = "Arrivo",
                BindingContext = viewModel
            };
            arrivalPin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["ArrivalPinColor"]);

            arrivalPin.SetBinding(Pin.IsVisibleProperty, "arrivalPinVisibility");
            arrivalPin.IsDraggable = true;


            map.MapClicked += Map_MapClicked;

            // The map gets an explicit height of half the screen, so an 800-unit screen gives a
            // 400-unit map.
            map.HeightRequest = App.ScreenHeight / 2;


            stack.Children.Add(map);
        }

        /// <summary>
        /// Each click fills the first empty slot: the first places the departure pin, the next
        /// places the arrival pin, and once both are visible further clicks change nothing. The
        /// checks read each pin's IsVisible, which is bound to the matching visibility flag.
        /// Setting that flag is what moves later clicks on to the next branch.
        /// </summary>
        private void Map_MapClicked(object sender, MapClickedEventArgs e)
        {
            if (!departurePin.IsVisible) {

                // The clicked point goes both to the view model, which the create button saves,
                // and to the pin shown on the map.
                viewModel.departurePosition = new Position(e.Point.Latitude, e.Point.Longitude);
                departurePin.Position = new Position(e.Point.Latitude, e.Point.Longitude);
                map.Pins.Add(departurePin);
                viewModel.departurePinVisibility = true;
                
                // Returning here keeps the same click from also placing the arrival pin.
                return;
            }

            if (!arrivalPin.IsVisible) {

                viewModel.arrivalPosition = new Position(e.Point.Latitude, e.Point.Longitude);
                arrivalPin.Position = new Position(e.Point.Latitude, e.Point.Longitude);
                viewModel.arrivalPinVisibility = true;

                map.Pins.Add(arrivalPin);

            }
                
        }

        private void CreateButton_Clicked(object sender, EventArgs e) 
        {
            // Saving comes before navigation, so the next page is created only after the view
            // model has written its values.
            viewModel.saveToModel();
            

            if (isItinerary) 
            {
                Navigation.PushAsync(new CreateItineraryPage());
            } 
            else 
            {
                Navigation.PushAsync(new TourplanPage(0,null));
            }
        }

        private void DepartureEntry_Unfocused(object sender, FocusEventArgs e)
        {
            viewModel.departureListVisibility = false;
        }

        private void ArrivalEntry_Unfocused(object sender, FocusEventArgs e)
        {
            viewModel.arrivalListVisibility = false;
        }

        /// <summary>
        /// Lets the view model turn the tapped index into a position. It then moves the departure
        /// pin there and recenters the map on it with an animated 1000 m radius.
        /// </summary>
        private void DepartureList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            viewModel.departureSelected(e.ItemIndex);
            departurePin.Position = viewModel.departurePosition;
            map.MoveToRegion(MapSpan.FromCenterAndRadius(departurePin.Position, Distance.FromMeters(1000)), true);
        }

        /// <summary>
        /// Works like the departure handler, and also recolors the arrival pin with the AppBlue
        /// resource.
        /// </summary>
        private void ArrivalList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            viewModel.arrivalSelected(e.ItemIndex);
            arrivalPin.Position = viewModel.arrivalPosition;
            arrivalPin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["AppBlue"]);
            map.MoveToRegion(MapSpan.FromCenterAndRadius(arrivalPin.Position, Distance.FromMeters(1000)), true);
        }

        /// <summary>
        /// Forwards the change to the view model's departureTextChanged; the arrival handler below
        /// does the same for arrival.
        /// </summary>
        private async void departureTextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.departureTextChanged();
        }

        private async void arrivalTextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.arrivalTextChanged();
        }
    }
}

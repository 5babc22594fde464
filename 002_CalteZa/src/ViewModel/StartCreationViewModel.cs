/*
 * Backs the trip setup form, which holds a name, departure and arrival dates and times and,
 * outside itinerary mode, two places found by typing. Each typing call raises a flag and reports
 * to a TypeAssistant, whose Idled event runs assistant_Idled; that handler queries CaltezaAPI with
 * the typed text and shows up to five suggestions. Picking a suggestion through departureSelected
 * or arrivalSelected fixes that place's position and shows its pin. Most setters rerun
 * setCreateButtonEnabled, and saveToModel later copies the values into the ApplicationModel held
 * by the running App.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using CalteZa.Models;
using System.Globalization;
using CalteZa.Utils;
namespace CalteZa.ViewModel
{
    public class StartCreationViewModel: BaseViewModel
    {
        ApplicationModel _applicationModel;
        /// <summary>
        /// Set once in the constructor. When true, no suggestion lists are created,
        /// setCreateButtonEnabled checks only the name and the date order, and saveToModel writes
        /// no times or points.
        /// </summary>
        bool isItinerary;
        DateTime _departureDate;
        DateTime _arrivalDate;
        DateTime _maxDepartureDate;
        TimeSpan _arrivalTime;
        TimeSpan _departureTime;
        ObservableCollection<string> _departureList;
        ObservableCollection<string> _arrivalList;
        /// <summary>
        /// Full search results behind the shown lists, which show the display names of the first
        /// five entries in the same order, so a list index also indexes these. departure and
        /// arrival hold the picked result until another pick replaces it.
        /// </summary>
        List<NominatimValue> departureListNominatim;
        List<NominatimValue> arrivalListNominatim;
        NominatimValue departure;
        NominatimValue arrival;
        Position _departurePosition;
        Position _arrivalPosition;
        bool _departurePinVisibility;
        bool _arrivalPinVisibility;
        string _departureText;
        string _arrivalText;
        bool _arrivalListVisibility;
        bool _departureListVisibility;
        bool _createButtonEnabled;
        string _name;
        TypeAssistant assistant;
        /// <summary>
        /// Each records that its box was typed in since the idle callback last searched for it, so
        /// a pause after typing in both boxes runs both searches.
        /// </summary>
        bool departureTextChanging;
        bool arrivalTextChanging;
        bool _loading;

        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
                setCreateButtonEnabled();
                OnPropertyChanged("name");
            }
        }

        public bool createButtonEnabled
        {
            get { return _createButtonEnabled; }
            set
            {
                _createButtonEnabled = value;
                OnPropertyChanged("createButtonEnabled");
            }
        }

        public Position departurePosition
        {
            get { return _departurePosition; }
            set
            {
                _departurePosition = value;
                setCreateButtonEnabled();
                OnPropertyChanged("departurePosition");
            }
        }

        public Position arrivalPosition
        {
            get { return _arrivalPosition; }
            set
            {
                _arrivalPosition = value;
                setCreateButtonEnabled();
                OnPropertyChanged("arrivalPosition");
            }
        }

        public bool departurePinVisibility
        {
            get { return _departurePinVisibility; }
            set
            {
                _departurePinVisibility = value;
                OnPropertyChanged("departurePinVisibility");
            }
        }

        public bool arrivalPinVisibility
        {
            get { return _arrivalPinVisibility; }
            set
            {
                _arrivalPinVisibility = value;
                OnPropertyChanged("arrivalPinVisibility");
            }
        }

        public bool arrivalListVisibility
        {
            get { return _arrivalListVisibility; }
            set
            {
                _arrivalListVisibility = value;
                OnPropertyChanged("arrivalListVisibility");
            }
        }

        public bool departureListVisibility
        {
            get { return _departureListVisibility; }
            set
            {
                _departureListVisibility = value;
                OnPropertyChanged("departureListVisibility");
            }
        }

        public string arrivalText
        {
            get { return _arrivalText; }
            set
            {
                _arrivalText = value;
                OnPropertyChanged("arrivalText");
            }
        }

        public string departureText
        {
            get { return _departureText; }
            set
            {
                _departureText = value;
                OnPropertyChanged("departureText");
            }
        }

        public ObservableCollection<string> departureList
        {
            get { return _departureList; }
            set
            {
                _departureList = value;
                OnPropertyChanged("departureList");
            }
        }

        public ObservableCollection<string> arrivalList
        {
            get { return _arrivalList; }
            set
            {
                _arrivalList = value;
                OnPropertyChanged("arrivalList");
            }
        }

        public DateTime departureDate
        {
            get { return _departureDate; }
            set
            {
                _departureDate = value;
                // Each new departure date moves the maximum to seven days after it, so a departure
                // on the 10th gives a maximum on the 17th.
                maxDepartureDate = departureDate.AddDays(7);
                setCreateButtonEnabled();
                OnPropertyChanged("departureDate");
            }
        }
        public DateTime maxDepartureDate
        {
            get { return _maxDepartureDate; }
            set
            {
                _maxDepartureDate = value;
                OnPropertyChanged("maxDepartureDate");
            }
        }

        public DateTime arrivalDate
        {
            get { return _arrivalDate; }
            set
            {
                _arrivalDate = value;
                setCreateButtonEnabled();
                OnPropertyChanged("arrivalDate");
            }
        }
        public TimeSpan arrivalTime
        {
            get { return _arrivalTime; }
            set
            {
                _arrivalTime = value;
                setCreateButtonEnabled();
                OnPropertyChanged("arrivalTime");
            }
        }
        public TimeSpan departureTime
        {
            get { return _departureTime; }
            set
            {
                _departureTime = value;
                setCreateButtonEnabled();
                OnPropertyChanged("departureTime");
            }
        }

        /// <summary>
        /// Called from the setters of the name, positions, dates and times, so the button follows
        /// every edit. Outside itinerary mode, each early return turns the button off before the
        /// general test runs.
        /// </summary>
        void setCreateButtonEnabled() { 
        
            // TimeSpan is a struct, so the time null checks here and below are always true; a
            // place is chosen once its position is no longer the default 0,0.
            if (isItinerary)
            {
                createButtonEnabled = !String.IsNullOrEmpty(name)
                            && departureTime != null
                            && arrivalTime != null
                            && arrivalDate.CompareTo(departureDate) >= 0 ? true : false;

                return;
            }
            
            // On a single day, an arrival before the departure can never be valid: a 10:00
            // departure with a 09:30 arrival turns the button off.
            if (arrivalDate.CompareTo(departureDate) == 0
                && arrivalTime < departureTime)
            {
                createButtonEnabled = false;
                return;
            }

            // Date ticks plus time-of-day ticks give the departure instant, so a midnight date
            // plus 09:30 gives 09:30 that day. A departure already past on the device clock
            // disables the button. This is checked only when a setter runs, so a form left open is
            // not rechecked as time passes.
            if (DateTime.Now.CompareTo(new DateTime(departureDate.Ticks + departureTime.Ticks)) > 0)
            {
                createButtonEnabled = false;
                return;
            }


            
            
            // Both places must also be picked. When the dates differ, the times are not compared,
            // because a later arrival date already comes after the departure.
            createButtonEnabled = !String.IsNullOrEmpty(name)
                                    && departureTime != null
                                    && arrivalTime != null
                                    && departurePosition != default(Position)
                                    && arrivalPosition != default(Position)
                                    && arrivalDate.CompareTo(departureDate) >= 0 ? true : false;
        
        }

        public ApplicationModel applicationModel
        {
            get { return _applicationModel; }
            set
            {
                _applicationModel = value;
                OnPropertyChanged("applicationModel");
            }
        }
        public bool loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                OnPropertyChanged("loading");
            }
        }



        public StartCreationViewModel(bool isItinerary)
        {
            // Defaults are departing today and arriving tomorrow. The backing fields are written
            // directly, so no setter runs setCreateButtonEnabled before isItinerary is set.
            _departureDate = DateTime.Now.Date;
            _arrivalDate = DateTime.Now.Date.AddDays(1);
            _maxDepartureDate = DateTime.Now.Date.AddDays(7);
            // One and two minutes from now as times of day, so near midnight they wrap to 00:00.
            // The clock is read once, so hour and minute come from the same instant.
            var now = DateTime.Now;
            _arrivalTime = new TimeSpan(now.AddMinutes(1).Hour, now.AddMinutes(1).Minute, 0);
            _departureTime = new TimeSpan(now.AddMinutes(2).Hour, now.AddMinutes(2).Minute, 0);
            // saveToModel assigns members through this property, so ApplicationModel is a
            // reference type and the writes reach the object the running App holds.
            applicationModel = ((App)Xamarin.Forms.Application.Current).applicationModel;
            assistant = new TypeAssistant(600);
            assistant.Idled += assistant_Idled;
            this.isItinerary = isItinerary;

            if (!isItinerary)
            {
                // assistant_Idled clears and fills these collections, so they must exist before
                // the first search result arrives. Pins stay hidden until a place is picked.
                departureList = new ObservableCollection<string>();
                arrivalList = new ObservableCollection<string>();
                departurePinVisibility = false;
                arrivalPinVisibility = false;
            }

            // The button starts disabled because the name is empty until the user types one.
            createButtonEnabled = false;
            
        }

        /// <summary>
        /// Marks only the departure box as changed, so assistant_Idled knows which of the two
        /// searches to run.
        /// </summary>
        public void departureTextChanged()
        {
            departureTextChanging = true;
            assistant.TextChanged();
        }
        public void arrivalTextChanged()
        {
            arrivalTextChanging = true;
            assistant.TextChanged();
        }

        /// <summary>
        /// index counts into the shown suggestions, so index 2 picks the third search result. The
        /// result is stored before its name goes into the box, so the next idle finds the text
        /// equal to the picked name and does not search again. Latitude and longitude are parsed
        /// with the invariant culture, so a dot decimal such as 45.07 reads the same on any device
        /// locale.
        /// </summary>
        public void departureSelected(int index)
        {
            departureListVisibility = false;
            departure = departureListNominatim[index];
            departureText = departure.display_name;
            departurePosition = new Position(Double.Parse(departure.lat, CultureInfo.InvariantCulture),
                                    Double.Parse(departure.lon, CultureInfo.InvariantCulture));
            departurePinVisibility = true;
        }

        /// <summary>
        /// Does for the arrival box what departureSelected does for departure; setting
        /// arrivalPosition also reruns setCreateButtonEnabled.
        /// </summary>
        public void arrivalSelected(int index)
        {
            arrivalListVisibility = false;
            arrival = arrivalListNominatim[index];
            arrivalText = arrival.display_name;
            arrivalPosition = new Position(Double.Parse(arrival.lat, CultureInfo.InvariantCulture),
                                   Double.Parse(arrival.lon, CultureInfo.InvariantCulture));
            arrivalPinVisibility = true;
        }

        /// <summary>
        /// Dates and the name are always written. Times and new GeoPosition objects for both places
        /// are written only outside itinerary mode, so in itinerary mode the model keeps whatever
        /// times and points it already held.
        /// </summary>
        public void saveToModel()
        {
            
            this.applicationModel.departureDate = departureDate;
            this.applicationModel.arrivalDate = arrivalDate;
            this.applicationModel.itineraryAlias = name;
            if (!isItinerary) { 
                this.applicationModel.departureTime = departureTime;
                this.applicationModel.arrivalTime = arrivalTime;
                this.applicationModel.departurePoint = new GeoPosition();
                this.applicationModel.departurePoint.latitude = departurePosition.Latitude;
                this.applicationModel.departurePoint.longitude = departurePosition.Longitude;
                this.applicationModel.arrivalPoint = new GeoPosition();
                this.applicationModel.arrivalPoint.latitude = arrivalPosition.Latitude;
                this.applicationModel.arrivalPoint.longitude = arrivalPosition.Longitude;
            }
            
        }

        /// <summary>
        /// Runs after typing pauses. The departure search is awaited before the arrival search
        /// starts, so a pause after editing both boxes sends the two requests one after the other.
        /// </summary>
        private async void assistant_Idled(object sender, EventArgs e)
        {
            //qua deve checkare se è aggiornare partenza oppure aggiornare arrivo
            if (departureTextChanging) {
                // The flag is cleared before the await, so typing that arrives during the search
                // raises it again and the next pause searches anew.
                departureTextChanging = false;
                // When the text equals the picked place's name, the box still shows that
                // selection, so no search runs.
                if (departure == null || !departureText.Equals(departure.display_name))
                {
                    if (departureText != "")
                    {
                        // The pin hides once the text no longer names the picked place, but
                        // departurePosition keeps its old value.
                        departurePinVisibility = false;
                        // The query is captured before the await so the reply can be matched
                        // against the text as it is when the reply arrives.
                        var searched = departureText;
                        var found = await CaltezaAPI.GetNominatimByName(searched);
                        // A null result, or one for text that has changed since, leaves the
                        // previous suggestions, their places and their visibility as they were.
                        if (found != null && searched == departureText)
                        {
                            departureListNominatim = found;
                            departureList.Clear();
                            // Eight results show only the first five names. Clear and Add keep the
                            // same collection object bound to the view.
                            for (int i = 0; i < departureListNominatim.Count&& i < 5; i++)
                            {
                                departureList.Add(departureListNominatim[i].display_name);
                            }
                            departureListVisibility = true;
                        }
                    }
                    else
                    {
                        // Empty text hides both the pin and the suggestions without calling the
                        // service.
                        departurePinVisibility = false;
                        departureListVisibility = false;
                    }
                }
            }
            if (arrivalTextChanging)
            {
                arrivalTextChanging = false;
                if (arrival == null || !arrivalText.Equals(arrival.display_name))
                {
                    if (arrivalText != "")
                    {
                        arrivalPinVisibility = false;
                        var searched = arrivalText;
                        var found = await CaltezaAPI.GetNominatimByName(searched);
                        if (found != null && searched == arrivalText)
                        {
                            arrivalListNominatim = found;
                            arrivalList.Clear();
                            for (int i = 0; i < arrivalListNominatim.Count && i < 5; i++)
                            {
                                arrivalList.Add(arrivalListNominatim[i].display_name);
                            }
                            arrivalListVisibility = true;
                        }
                    }
                    else {
                        arrivalPinVisibility = false;
                        arrivalListVisibility = false;
                    }
                }
            }
            
        }
    }
}

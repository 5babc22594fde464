/*
 * Builds a multi-day tour plan for display. It either sends a planning request built from the
 * shared application model's dates, times, points and selected sights, or loads a saved plan by
 * id. In both cases it splits the returned visits into one time-sorted list per day.
 * createListOfDay needs solution and the application model's departure and arrival dates set
 * first, so createTourplan or getTourplan must finish before the day lists are read. For a bag
 * item it marks visited steps from the item's log. Activation and visit toggles change the bound
 * texts and the update button's visibility, then send the change to the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    public class TourplanViewModel : BaseViewModel
    {
        
        /// <summary>
        /// One observable list per trip day, in entry-time order, for the view to bind to;
        /// createListOfDay replaces it on each run.
        /// </summary>
        public List<ObservableCollection<Visit>> daysCollection;
        /// <summary>
        /// Unsorted per-day lists that createListOfDay fills, sorts and then copies into
        /// daysCollection.
        /// </summary>
        public List<List<Visit>> visitsByDay;
        private int _days;

        private int tourID;

        private ApplicationModel _applicationModel;

        private TourplanSolution solution;
        private TourplanInstance instance;
        private Tourplan tour;

        /// <summary>
        /// Set only by the BagItem constructor. When it is null, log marking is skipped, but
        /// activate, deActivate, updateLog and visit all dereference it.
        /// </summary>
        public BagItem bagItem;
        public bool emptyTour { get { return _emptyTour; } set { _emptyTour = value; OnPropertyChanged("emptyTour"); } }
        private bool _emptyTour;

        private List<StepVisited> visitatedSteps;

        public string activationString { get { return _activationString; } set { _activationString = value; OnPropertyChanged("activationString"); } }
        private string _activationString;

        public string activate_button_text { get { return _activate_button_text; } set { _activate_button_text = value; OnPropertyChanged("activate_button_text"); } }
        private string _activate_button_text;

        public bool update_button_visibility { get { return _update_button_visibility; } set { _update_button_visibility = value; OnPropertyChanged("update_button_visibility"); } }
        private bool _update_button_visibility;

        public string daysLabelText { get { return _daysLabelText; } set { _daysLabelText = value; OnPropertyChanged("daysLabelText"); } }
        private string _daysLabelText;

        public int days
        {
            get => _days;
            set
            {
                _days = value;
                OnPropertyChanged("days");
            }
        }

        public ApplicationModel applicationModel { get => _applicationModel; set { _applicationModel = value; OnPropertyChanged("applicationModel"); } }

        /// <summary>
        /// Leaves bagItem null and the activation and button texts unset.
        /// </summary>
        public TourplanViewModel()
        {
            applicationModel = ((App)App.Current).applicationModel;
            daysCollection = new List<ObservableCollection<Visit>>();

        }

        public TourplanViewModel(BagItem it)
        {
            applicationModel = ((App)App.Current).applicationModel;
            daysCollection = new List<ObservableCollection<Visit>>();

            bagItem = it;

            activationString = AppResources.ITINERARY_IS_NOT_ACTIVE;
            activate_button_text = AppResources.ACTIVATE_ITINERARY;

            // Only activation_status 1 switches to the active texts; any other value keeps the
            // inactive ones.
            if (bagItem.activation_status == 1)
            {
                activate_button_text = AppResources.DEACTIVATE_ITINERARY;
                activationString = AppResources.ITINERARY_IS_ACTIVE;
            }

            update_button_visibility = false;

        }


        public async Task createTourplan()
        {
            instance = new TourplanInstance();
            // Dates go out as year-month-day with month and day padded to two digits, so month 3
            // becomes "03".
            instance.departuredate = applicationModel.departureDate.Year.ToString() + "-"
                + applicationModel.departureDate.Month.ToString("D2") + "-"
                + applicationModel.departureDate.Day.ToString("D2");

            instance.arrivaldate = applicationModel.arrivalDate.Year.ToString() + "-"
                + applicationModel.arrivalDate.Month.ToString("D2") + "-"
                + applicationModel.arrivalDate.Day.ToString("D2");

            // Times go out as hours:minutes from the TimeSpan's Hours and Minutes, so 9 h 5 min
            // gives "09:05"; any whole-day part of the TimeSpan is dropped.
            instance.departuretime = applicationModel.departureTime.Hours.ToString("D2")
                + ":" + applicationModel.departureTime.Minutes.ToString("D2");

            instance.arrivaltime = applicationModel.arrivalTime.Hours.ToString("D2")
                + ":" + applicationModel.arrivalTime.Minutes.ToString("D2");

            // The invariant culture keeps a decimal point in each coordinate, so the comma only
            // separates latitude from longitude, as in "45.07,7.68".
            instance.departurepoint = applicationModel.departurePoint.latitude.ToString(CultureInfo.InvariantCulture)
                + "," + applicationModel.departurePoint.longitude.ToString(CultureInfo.InvariantCulture);

            instance.arrivalpoint = applicationModel.arrivalPoint.latitude.ToString(CultureInfo.InvariantCulture)
                + "," + applicationModel.arrivalPoint.longitude.ToString(CultureInfo.InvariantCulture);

            // Cost cap and preference are fixed strings, not read from the application model.
            instance.maxcost = "200";

            instance.preference = "museum:10";

            string result = "";
            // Appends each selected id followed by a comma.
            for (int i = 0; i < applicationModel.PoiOrEventSelected.Count; i++)
            {
                result += applicationModel.PoiOrEventSelected[i].id.ToString();
                result += ",";
            }

            // Drops the trailing comma, e.g. ids 4 and 9 give "4,9". With no selected sights the
            // planner is asked for none and the tour comes back empty.
            instance.poi = result.TrimEnd(',');

            // Strips the time of day, so saveTourplan adds departureTime to midnight and
            // createListOfDay's day count starts from midnight.
            applicationModel.departureDate = applicationModel.departureDate.Date;

            tour = await CaltezaAPI.CreateTourplan(instance);

            solution = tour.GetSolution();

            createListOfDay();

        }

        private void createListOfDay()
        {

            // Inclusive day count: departure on the 1st and arrival on the 3rd gives 2 + 1 = 3. An
            // arrival before the departure is clamped to 1 day.
            days = (applicationModel.arrivalDate - applicationModel.departureDate).Days + 1;
            if (days <= 0)
            {
                days = 1;
            }
            // Provisional label; it is rewritten after empty days are discounted.
            daysLabelText = "Durata " + days + " giorni";

            daysCollection = new List<ObservableCollection<Visit>>();
            visitsByDay = new List<List<Visit>>();

            for (int i = 0; i < days; i++)
            {
                daysCollection.Add(new ObservableCollection<Visit>());
                visitsByDay.Add(new List<Visit>());

            }

            for (int i = 0; i < solution.visits.Count; i++)
            {
                Visit v = solution.visits[i];


                Console.WriteLine(v.poi.extraData.name);

                // Each visit goes into the list for its entry day. Visits dated on or before
                // departure land in day 0. A visit dated after the last day would index past the
                // end of visitsByDay.
                visitsByDay[getIndexFromVisit(v)].Add(v);
            }

            for (int i = 0; i < visitsByDay.Count; i++)
            {
                // Sorts by enter ticks, so the position in a day's list follows the time of entry;
                // log sequences rely on this order.
                visitsByDay[i].Sort((x, y) => x.enter.CompareTo(y.enter));

                for (int j = 0; j < visitsByDay[i].Count; j++)
                {
                    daysCollection[i].Add(visitsByDay[i][j]);
                }
            }


            // days is recounted as the number of days holding at least one visit. A 3-day span
            // with visits only on the first and third day shows 2; no visits gives 0 and sets
            // emptyTour.
            days = 0;
            for (int i = 0; i < daysCollection.Count; i++)
            {
                if (daysCollection[i].Count > 0)
                {
                    days++;
                }
            }

            if (bagItem != null)
            {
                if (bagItem.Log == null)
                {
                    // The stored log is a JSON string that itself holds JSON. The first call
                    // unwraps the string and the second parses the ItineraryLog.
                    if (!String.IsNullOrEmpty(bagItem.log))
                    {
                        string deserialized_log = JsonConvert.DeserializeObject<string>(bagItem.log);
                        bagItem.Log = JsonConvert.DeserializeObject<ItineraryLog>(deserialized_log);
                    }
                }
                
                if(bagItem.Log != null)
                {
                    if (bagItem.Log.steps != null)
                    {
                        foreach (StepVisited step in bagItem.Log.steps)
                        {
                            // Only status 1 marks a step. day_number and sequence are 1-based,
                            // hence the -1. A pair outside the built lists throws.
                            if (step.status == 1)
                            {
                                daysCollection[step.day_number - 1][step.sequence - 1].visited_image = "apply.png";
                            }
                        }
                    }
                    
                }
                
                   
            }



            daysLabelText = "Durata " + days + " giorni";

            if (days == 0)
            {
                emptyTour = true;
            }
            else
            {
                emptyTour = false;
            }
        }

        public async Task getTourplan(int id)
        {
            tourID = id;

            tour = await CaltezaAPI.GetTourplan(id, applicationModel.auth.token);



            // A null result leaves the dates, solution and day lists from the earlier state.
            if (tour != null)
            {
                // The saved start and end days overwrite the shared departure and arrival dates, as
                // dates without their time of day like a new plan's, which createListOfDay then
                // uses for day indexing.
                applicationModel.departureDate = tour.start.Date; ;
                applicationModel.arrivalDate = tour.end.Date;
                applicationModel.itineraryAlias = tour.name;

                solution = tour.GetSolution();
                instance = tour.GetInstance();


                createListOfDay();
            }


        }



        /// <summary>
        /// Reads enter as DateTime ticks and counts whole calendar days from departure: departure
        /// on the 10th and entry on the 12th gives 2. Zero or negative differences return 0.
        /// </summary>
        private int getIndexFromVisit(Visit v)
        {
            var visit_date = new DateTime(v.enter);
            int index = (visit_date.Date - applicationModel.departureDate.Date).Days;


            if (index <= 0)
            {
                return 0;
            }
            else
            {
                return index;
            }
        }

        public async Task<bool> saveTourplan()
        {
            // Unix seconds: the date's offset from 1970-01-01 plus the time of day. Neither
            // DateTime carries a time zone, so no conversion happens.
            TimeSpan departureSinceEpoch = applicationModel.departureDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
            long date_start = (long)(departureSinceEpoch.TotalSeconds + applicationModel.departureTime.TotalSeconds);

            TimeSpan arrivalSinceEpoch = applicationModel.arrivalDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
            long date_end = (long)(arrivalSinceEpoch.TotalSeconds + applicationModel.arrivalTime.TotalSeconds);

            // Sends back tour.data, so tour must already be set by createTourplan or getTourplan.
            return await CaltezaAPI.SaveTourplan(applicationModel.itineraryAlias, date_start, date_end, tour.data, applicationModel.auth.token);

        }

        public async Task activate()
        {

            // The local status and bound texts change before the server call and do not depend on
            // its result.
            bagItem.activation_status = 1;
            activate_button_text = AppResources.DEACTIVATE_ITINERARY;
            // Shows the update button after activation.
            update_button_visibility = true;
            activationString = AppResources.ITINERARY_IS_ACTIVE;

            await CaltezaAPI.ActivateItinerary(bagItem.id, 1, applicationModel.auth.token);

        }

        public async Task deActivate()
        {
            bagItem.activation_status = 0;
            activationString = AppResources.ITINERARY_IS_NOT_ACTIVE;
            activate_button_text = AppResources.ACTIVATE_ITINERARY;
            update_button_visibility = false;
            await CaltezaAPI.ActivateItinerary(bagItem.id, 0, applicationModel.auth.token);
        }

        public async Task updateLog()
        {
            // Sends the whole log and hides the update button only after the call completes.
            await CaltezaAPI.UpdateItineraryLog(bagItem.Log, bagItem.id, applicationModel.auth.token);
            update_button_visibility = false;
        }

        /// <summary>
        /// Toggles a step's visited status. day_number and sequence come in 0-based and are stored
        /// 1-based, so day 0 step 2 becomes day 1 sequence 3. An unvisited step gets status 1; a
        /// visited one gets status 0. Both paths show the update button.
        /// </summary>
        public void visit(PoiOrEvent step, int day_number, int sequence)
        {

            if (bagItem.Log == null)
            {
                bagItem.Log = new ItineraryLog();
            }

            string type = "POI";

            // Exact type match, so a subclass of Event is recorded as "POI".
            if (step.GetType() == typeof(Event))
            {
                type = "EVENT";
            }

            if (!bagItem.Log.visited(day_number + 1, sequence + 1))
            {
                update_button_visibility = true;
                bagItem.Log.updateStep(new StepVisited(step.id, type, 1, day_number + 1, sequence + 1));
            }
            else
            {
                update_button_visibility = true;
                bagItem.Log.updateStep(new StepVisited(step.id, type, 0, day_number + 1, sequence + 1));
            }
        }


    }
}

/*
 * Backs an itinerary detail screen: getItinerary fetches the itinerary, groups its steps by day,
 * orders them by sequence and fills one observable list of points of interest and events per day,
 * then marks the visited ones from the bag item's log. The remaining methods handle reviews,
 * activation and visit logging. One constructor takes a bare id; the other takes a bag item, which
 * the activation and log methods need. getItinerary must run before visit or the log is used,
 * since both index into days with the same 1-based day and sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CalteZa.Models;
using System.Threading.Tasks;
using Xamarin.Forms;
using CalteZa.Utils;
using Newtonsoft.Json;

namespace CalteZa.ViewModel
{
    public class ItineraryViewModel : BaseViewModel
    {

        /// <summary>
        /// One collection per itinerary day, index day_number - 1, holding each step's poi or event
        /// in sequence order; rebuilt on each getItinerary call.
        /// </summary>
        public List<ObservableCollection<PoiOrEvent>> days;
        /// <summary>
        /// Parallel to days: the raw steps of each day, sorted by sequence.
        /// </summary>
        public List<List<Step>> stepsByDay;

        /// <summary>
        /// Itinerary id used by getItinerary and the review calls; both constructors set it.
        /// </summary>
        int id;
        private ApplicationModel _applicationModel;
        private Itinerary _itinerary;
        /// <summary>
        /// Null when built from a bare id; swapStatus, activate, deActivate, updateLog and visit
        /// all dereference it.
        /// </summary>
        public BagItem bagItem;

        private string _activationString;
        private string _activate_button_text;
        private bool _update_button_visibility;

        private string _daysLabelText;

        //EDIT E VISUALIZZA RECENSIONI
        private bool _writeReviewVisibility;
        private bool _buttonWriteReviewVisibility;
        private string _myReviewContent;
        private int _valutation;
        /// <summary>
        /// Chooses, in sendMyReview, between updating review myReviewId and posting a new one.
        /// </summary>
        public bool updateReview;
        public int myReviewId;
        private Reviews _reviews;
        private bool _nextPageEnabled;
        private bool _prevPageEnabled;


      

        public string activationString
        {
            get { return _activationString; }
            set
            {
                _activationString = value;
                OnPropertyChanged("activationString");
            }
        }

        public string activate_button_text
        {
            get { return _activate_button_text; }
            set
            {
                _activate_button_text = value;
                OnPropertyChanged("activate_button_text");
            }
        }
        public bool update_button_visibility
        {
            get { return _update_button_visibility; }
            set
            {
                _update_button_visibility = value;
                OnPropertyChanged("update_button_visibility");
            }
        }
        
        public string daysLabelText
        {
            get { return _daysLabelText; }
            set
            {
                _daysLabelText = value;
                OnPropertyChanged("daysLabelText");
            }
        }

        public int valutation
        {
            get { return _valutation; }
            set
            {
                _valutation = value;
                OnPropertyChanged("valutation");
            }
        }

        public string myReviewContent
        {
            get { return _myReviewContent; }
            set
            {
                _myReviewContent = value;
                OnPropertyChanged("myReviewContent");
            }
        }

        public bool buttonWriteReviewVisibility
        {
            get { return _buttonWriteReviewVisibility; }
            set
            {
                _buttonWriteReviewVisibility = value;
                OnPropertyChanged("buttonWriteReviewVisibility");
            }
        }

        public bool writeReviewVisibility
        {
            get { return _writeReviewVisibility; }
            set
            {
                _writeReviewVisibility = value;
                OnPropertyChanged("writeReviewVisibility");
            }
        }

        public Reviews reviews
        {
            get { return _reviews; }
            set
            {
                _reviews = value;
                OnPropertyChanged("reviews");
            }
        }

        public bool nextPageEnabled
        {
            get { return _nextPageEnabled; }
            set
            {
                _nextPageEnabled = value;
                OnPropertyChanged("nextPageEnabled");
            }
        }

        public bool prevPageEnabled
        {
            get { return _prevPageEnabled; }
            set
            {
                _prevPageEnabled = value;
                OnPropertyChanged("prevPageEnabled");
            }
        }




        public Models.Itinerary itinerary {
            get
            {
                return _itinerary;
            }
            set
            {
                _itinerary = value;
                OnPropertyChanged("itinerary");
            }
        
        }

        public Models.ApplicationModel applicationModel {
                get
                {
                    return _applicationModel;
                }
                set
                {
                    _applicationModel = value;
                    OnPropertyChanged("applicationModel");
                }
         }


        //CONSTRUCTOR SENZA AUTENTICAZIONE UTENTE
        public ItineraryViewModel(int id)
        {
            
            // Without a bag item, activate_button_text stays null and the activation text is
            // empty.
            applicationModel = ((App)Application.Current).applicationModel;
            buttonWriteReviewVisibility = true;
            activationString = "";

            this.id = id;
        }

        //CONSTRUCTOR CON UTENTE AUTENTICATO
        public ItineraryViewModel(Models.BagItem it)
        {

            applicationModel = ((App)Application.Current).applicationModel;
            buttonWriteReviewVisibility = true;
            bagItem = it;

            // Copied so review calls use the same id as with the id constructor.
            id = it.itinerary.id;

            // Starts as inactive; only activation_status 1 switches the texts to active, any other
            // value shows inactive.
            activationString = AppResources.ITINERARY_IS_NOT_ACTIVE;
            activate_button_text = AppResources.ACTIVATE_ITINERARY;
            if (bagItem.activation_status == 1)
            {
               
                activate_button_text = AppResources.DEACTIVATE_ITINERARY;
                activationString = AppResources.ITINERARY_IS_ACTIVE;
            }
            // Hidden until an activation or a visit changes something that needs sending.
            update_button_visibility = false;
        }


        public async Task<Itinerary> getItinerary()
        {
            if (bagItem != null)
            {
                // bagItem.itinerary.id is the value already stored in id, so both branches request
                // the same itinerary.
                itinerary = await CaltezaAPI.GetItinerary(bagItem.itinerary.id, applicationModel.auth.token);
            } else
            {
                itinerary = await CaltezaAPI.GetItinerary(id, applicationModel.auth.token);
            }

            days = new List<ObservableCollection<PoiOrEvent>>();
            // For example days 3 gives "Durata 3 giorni".
            daysLabelText = "Durata " + itinerary.days.ToString() + " giorni";


            //definisce poi e eventi per ciacun giorno
            stepsByDay = new List<List<Step>>();
            // One empty slot per day so a 1-based day_number maps straight to an index.
            for (int i = 0; i < itinerary.days; i++)
            {
                days.Add(new ObservableCollection<PoiOrEvent>());
                stepsByDay.Add(new List<Step>());
            }

            //prendo dall'itinerario prelevato dal db tutti gli step corrispondenti all'id dell'itinerario e li metto
            //all'interno di stepsByDay[day number].. quindi ogni day number va a singolo index
            for (int i = 0; i < itinerary.steps.Count; i++)
            {
                var step = itinerary.steps[i];
                // day_number is 1-based: a step on day 2 goes to index 1; a day_number of 0 or
                // above days throws.
                stepsByDay[step.day_number - 1].Add(step);

            }

            //per ogni day number ordino in questo caso in base a sequence
            for (int j = 0; j < stepsByDay.Count; j++)
            {

              
                // Ascending by sequence, e.g. 3,1,2 becomes 1,2,3; List.Sort does not keep the
                // order of equal sequences.
                stepsByDay[j].Sort((Step x, Step y) => { return x.sequence.CompareTo(y.sequence); });


                //per ogni day number in questo caso 2, all'interno aggiungiamo gli step con daynumber uguale a j a day[j](day number)
                for (int k= 0; k < stepsByDay[j].Count; k++)
                {
                    // A step with a poi shows that poi even if it also has an event; a step with
                    // neither is left out, so later entries move up one position.
                    if (stepsByDay[j][k].poi != null)
                    {
                        days[j].Add(stepsByDay[j][k].poi);
                    }
                    else if (stepsByDay[j][k].@event != null)
                    {
                        days[j].Add(stepsByDay[j][k].@event);
                    }
                }
                
            }

           
            // metto le visual dei pois e degli eventi visitati a true se l utente ha visitato gia' l'itinerario
            if (bagItem != null && bagItem.Log == null && !string.IsNullOrEmpty(bagItem.log))
                    bagItem.Log = JsonConvert.DeserializeObject<ItineraryLog>(JsonConvert.DeserializeObject<string>(bagItem.log));
            // Log was decoded just above from log, a JSON string that itself holds JSON, so it is
            // parsed twice; the result is cached in Log and only decoded when Log is still null.
            if(bagItem != null && bagItem.Log != null && bagItem.Log.steps != null)
            {
                foreach (var item in bagItem.Log.steps)
                {
                    if (item.status == 1) {
                      // Log positions are 1-based and used as list indexes: day 2, sequence 3
                      // marks days[1][2]. Only status 1 sets the image; status 0 entries change
                      // nothing here.
                      days[item.day_number - 1][item.sequence - 1].visited_image = "apply.png";
                    }
                }
            }
            
             return itinerary;
        }

        public async Task getReviews()
        {
            reviews = await CaltezaAPI.GetReviews(id, CaltezaType.ITINERARY);
            // Page buttons follow the URLs the service returns; a null next_page_url (last page)
            // disables next.
            nextPageEnabled = reviews.next_page_url != null;
            prevPageEnabled = reviews.prev_page_url != null;
        }

        public async Task sendMyReview()
        {

            // Either way the form hides and the write button returns; the reload afterwards shows
            // the change.
            if (updateReview)
            {
                await CaltezaAPI.UpdateReview(myReviewId, valutation, myReviewContent, applicationModel.auth.token);
                writeReviewVisibility = false;
                buttonWriteReviewVisibility = true;
            }
            else
            {
                await CaltezaAPI.SendNewReview(id, "itinerary", valutation, myReviewContent, applicationModel.auth.token);
                buttonWriteReviewVisibility = true;
                writeReviewVisibility = false;
            }
            await getReviews();
        }


        //ATTIVA/DISATTIVA ITINERARIO
        public async Task swapStatus()
        {
            // Status 0 activates; any other value deactivates.
            if (bagItem.activation_status == 0)
            {
                await activate();
            }
            else
            {
                await deActivate();
            }
        }

        public async Task activate()
        {
            // Local state and texts change before the request, so the screen shows the new state
            // even if the call then fails.
            bagItem.activation_status = 1;
            activate_button_text = AppResources.DEACTIVATE_ITINERARY;
            // Activating shows the update button; deactivating hides it.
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

        //AGGIORNO IL LOG
        public async Task updateLog()
        {
            // Sends the whole Log for this bag item; the button is hidden only after the call
            // returns without throwing.
            await CaltezaAPI.UpdateItineraryLog(bagItem.Log, bagItem.id, applicationModel.auth.token);
            update_button_visibility = false;
        }

        internal async void saveItinerary()
        {
            // async void: callers cannot await the save or see its errors.
            await CaltezaAPI.SaveItinerary(itinerary, applicationModel.auth.token);
        }

        //ITINERARIO AUUTENTICATO VIENE SETTATO A TRUE O FALSE SE E' STATO VISITATO O MENO
        public void visit(PoiOrEvent step, int day_number, int sequence)
        {
            // Created on the first visit when the bag item has no log.
            if (bagItem.Log == null)
            {
                bagItem.Log = new ItineraryLog();
            }

            string type = "POI";
            // Only an exact Event type counts; anything else is logged as POI.
            if (step.GetType() == typeof(Event))
            {
                type = "EVENT";
            }

            // day_number and sequence are 0-based list positions, turned 1-based for the log: the
            // first step of the first day is (1,1). Each call toggles that step, status 1 if not
            // yet visited, else 0, and shows the update button.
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

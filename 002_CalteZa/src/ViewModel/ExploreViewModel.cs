/*
 * Backs the explore screen: it holds the points of interest and events shown on the map, the
 * category and type filters, a place search box with suggestions, and the user's favourite items,
 * all exposed as notifying properties for binding. The constructor builds the commands, starts
 * loading categories and types from CaltezaAPI, and wires a TypeAssistant. That assistant's single
 * debounce timer serves both the place box and the on-map name search, with textPositionChanging
 * recording which box changed last. A place comes either from a suggestion or from the device's
 * last known location. saveFilter then snapshots the live filters, dates and distance into
 * savedFilters and moves the map, which must first be supplied through setMap. Favourite toggles
 * go through applicationModel and are mirrored as heart images onto the map list and the filtered
 * list.
 */
using Newtonsoft.Json;
using CalteZa.Models;
using CalteZa.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.ObjectModel;

namespace CalteZa.ViewModel
{
    /// <summary>
    /// Shared through the static istance that getIstance creates on first use; AddListEventInPoi
    /// writes through that static, so it expects to run on that same instance.
    /// </summary>
    public class ExploreViewModel : CategoryViewModel
    {
        //Collezioni della Mappa utilizzate per le ricerche e per mostrare i marker presenti in mappa
        private ObservableCollection<PoiOrEvent> _poiOrEventOnMap;
        /// <summary>
        /// Items currently on the map; it is the source for the name search in assistant_Idled, for
        /// favourite toggles matched by id and name, and for heart-image syncing. Replacing the
        /// whole collection raises a change notification, while edits to its contents are reported
        /// by the collection itself.
        /// </summary>
        public ObservableCollection<PoiOrEvent> PoiOrEventOnMap
        {
            get
            {
                return _poiOrEventOnMap;
            }
            set
            {
                _poiOrEventOnMap = value;
                OnPropertyChanged("PoiOrEventOnMap");
            }
        }
        private ObservableCollection<PoiOrEvent> _eventInPoi;
        /// <summary>
        /// Events belonging to one point of interest, refilled by AddListEventInPoi; the
        /// constructor starts it empty.
        /// </summary>
        public ObservableCollection<PoiOrEvent> eventsInPoi
        {
            get { return _eventInPoi; }
            set
            {
                _eventInPoi = value;
                OnPropertyChanged("eventsInPoi");
            }
        }

        //Collezioni dei filtri per mostrare i filtri basati su pallino (OnOff)
        private ObservableCollection<Category> _categories;
        /// <summary>
        /// Category list for the on/off filter dots; replaced as a whole once the API answers, and
        /// left as it was when the API gives null.
        /// </summary>
        public ObservableCollection<Category> Categories
        {
            get { return _categories; }
            set
            {
                _categories = value;
                OnPropertyChanged("Categories");
            }
        }
        
        private ObservableCollection<PoiOrEventType> _typeList;
        /// <summary>
        /// Type list loaded by updateType in the same way as Categories.
        /// </summary>
        public ObservableCollection<PoiOrEventType> typeList
        {
            get { return _typeList; }
            set
            {
                _typeList = value;
                OnPropertyChanged("typeList");
            }
        }
        /// <summary>
        /// Builds updateCategories: the command fetches categories asynchronously and swaps in a
        /// new collection, so bindings see one PropertyChanged rather than per-item changes. Its
        /// can-execute always returns true.
        /// </summary>
        private void setUpdateCategoriesCommand()
        {
            updateCategories = new Command(async () =>
            {
                List<Category> c = await CaltezaAPI.GetCategories();
                if (c != null)
                {
                    Categories = new ObservableCollection<Category>(c);
                }
            }, () => true);
        }
        /// <summary>
        /// Builds updateType, which fetches the types and assigns them as a new collection.
        /// </summary>
        private void setUpdateTypeCommand()
        {
            updateType = new Command(async () =>
            {
                List<PoiOrEventType> types = await CaltezaAPI.GetTypes();
                typeList = new ObservableCollection<PoiOrEventType>(types);
            }, () => true);
        }
        /// <summary>
        /// Builds swapCategoryFilter, which hands the tapped category to filters.swapCategory; a
        /// null key is logged to the console and still passed on.
        /// </summary>
        private void setSwapCategoryFilter()
        {
            swapCategoryFilter = new Command<Category>(async (Category key) =>
            {
                if (key == null)
                {
                    Console.WriteLine("KEY NULL");
                }
                filters.swapCategory(key);
            });
        }
        /// <summary>
        /// This command and the add and remove filter commands below only forward the tapped
        /// category or type to the live filters object; nothing here refreshes the map, and
        /// savedFilters is untouched until saveFilter runs.
        /// </summary>
        private void setAddCategoryFilter()
        {
            addCategoryFilter = new Command<Category>((Category key) =>
            {
                filters.addCategory(key);
            });
        }
        private void setAddTypeFilter()
        {
            addTypeFilter = new Command<PoiOrEventType>((PoiOrEventType key) =>
            {
                filters.addType(key);
            });
        }
        private void setRemoveCategoryFilter()
        {
            removeCategoryFilter = new Command<Category>(async (Category key) =>
            {
                filters.removeCategory(key);
            });
        }
        private void setRemoveTypeFilter()
        {
            removeTypeFilter = new Command<PoiOrEventType>(async (PoiOrEventType key) =>
            {
                filters.removeType(key);
            });
        }
        private void setUpdatePinOnMap()
        {
            updatePinOnMap = new Command<string>(async (string key) =>
            {
                return;
            });
        }
        private string _SelectedImage;
        /// <summary>
        /// Heart icon file name shown for the clicked item, set by setClickedPoi from membership in
        /// the favourites and by the favourite commands.
        /// </summary>
        public string SelectedImage
        {
            get
            {
                return _SelectedImage;
            }
            set
            {
                _SelectedImage = value;
                OnPropertyChanged("SelectedImage");
            }
        }

        private string _heartToolbar;
        /// <summary>
        /// Toolbar heart icon: selected_heart.png while the favourites count is above zero,
        /// heart_button.png once it drops to zero; selectedPois changes in step with it.
        /// </summary>
        public string heartToolbar
        {
            get
            {
                return _heartToolbar;
            }
            set
            {
                _heartToolbar = value;
                OnPropertyChanged("heartToolbar");
            }
        }

        private bool _selectedPois;
        public bool selectedPois
        {
            get
            {
                return _selectedPois;
            }
            set
            {
                _selectedPois = value;
                OnPropertyChanged("selectedPois");
            }
        }
        /// <summary>
        /// Both lookups report whether the live filters hold the given category or type; they read
        /// filters, not the saved snapshot.
        /// </summary>
        public bool getSettedCategory(Category c)
        {
            return filters.contains(c);
        }
        public bool getSettedType(PoiOrEventType t)
        {
            return filters.contains(t);
        }
        /// <summary>
        /// Records p as poiClicked and derives from it the star value, the kind and the heart icon
        /// of the detail view.
        /// </summary>
        public void setClickedPoi(PoiOrEvent p)
        {
            poiClicked = p;
            // p and p.rating must be non-null; only averages itself may be null.
            if (poiClicked.rating.averages != null)
            {
                // With the invariant culture a dot is the decimal separator whatever the device
                // locale, so "3.5" gives 3.5. A parsed 0 and a null average both become 0.1.
                clickedStar = double.Parse(poiClicked.rating.averages, System.Globalization.CultureInfo.InvariantCulture);
                if (clickedStar == 0)
                    clickedStar = 0.1;
            }
            else
                clickedStar = 0.1;

            // The exact runtime type decides: only an object whose type is Poi itself counts as a
            // POI, and any other type, including a class derived from Poi, counts as an EVENT.
            if (poiClicked.GetType() == typeof(Poi))
                type = CaltezaType.POI;
            else
                type = CaltezaType.EVENT;

            // Membership is tested with Contains on the favourites collection, so the result
            // depends on how that collection compares items.
            if (applicationModel.PoiOrEventSelected.Contains(p))
            {
                SelectedImage = "circle_heart_full.png";

            }
            else
            {
                SelectedImage = "circle_heart_empty.png";
            }
        }
        /// <summary>
        /// Resets the live filters and the search state. The date window becomes now to three
        /// months ahead and distance becomes 0, so distanceKM reads "0 KM". The place and its text
        /// are cleared and around-me mode is turned off. savedFilters and the map are left as they
        /// are.
        /// </summary>
        public void clearFilter()
        {
            filters.clear();
            // DateTime.Now keeps the time of day, unlike the constructor's DateTime.Now.Date, and
            // the startDate setter copies it into minimumDate.
            startDate = DateTime.Now;
            endDate = DateTime.Now.AddMonths(3);
            isAroundMe = false;
            distance = 0;
            isActiveSlider = false;
            placeText = "";
            place = null;
            // clearFilter is not a property; the notification is a signal for anything listening
            // to PropertyChanged.
            OnPropertyChanged("clearFilter");
        }
        /// <summary>
        /// Order matters: filters must exist before the filter commands run, applicationModel must
        /// be set before the favourite commands are used, and each set* method must run before its
        /// command is executed below.
        /// </summary>
        public ExploreViewModel()
        {
            SelectedImage = "circle_heart_empty.png";
            heartToolbar = "heart_button.png";
            placeText = "";
            startDate = DateTime.Now.Date;
            // Until changed, the selectable dates run from today to ten days ahead; endDate is not
            // set here and keeps its default until clearFilter runs.
            maximumDate = DateTime.Now.Date.AddDays(10);
            minimumDate = DateTime.Now.Date;
            // Goes through the distance setter, so distanceKM starts as "1 KM".
            distance = 1;
            filters = new CalteZaFilters();
            

            // Requires App.Current to be this app's App; the cast throws otherwise.
            applicationModel = ((App)App.Current).applicationModel;

            //Costruisco i comandi necessari alla classe
            setSwapCategoryFilter();
            setAddCategoryFilter();
            setAddTypeFilter();
            setRemoveCategoryFilter();
            setRemoveTypeFilter();
            setUpdateCategoriesCommand();
            setUpdateTypeCommand();
            setAddToSelected();
            setRemoveToSelected();
            // Starts savedFilters as a fresh object so getFilterString can answer before any
            // saveFilter.
            savedFilters = new CalteZaFilters();
            //istanzio le collection delle categorie e di tipo
            updateCategories.Execute(null);
            updateType.Execute(null);
            //instaziono le Collection di mappa
            PoiOrEventOnMap = new ObservableCollection<PoiOrEvent>();
            filteredPoiOrEvents = new ObservableCollection<PoiOrEvent>();
            eventsInPoi = new ObservableCollection<PoiOrEvent>();
            //istanzio la collection di suggerimenti
            placeList = new ObservableCollection<string>();

            // One TypeAssistant with the default 600 ms delay serves both search boxes;
            // assistant_Idled runs once typing pauses.
            assistant = new TypeAssistant();
            assistant.Idled += assistant_Idled;
        }
        /// <summary>
        /// Snapshots the live filters into a new CalteZaFilters together with the current dates and
        /// distance, then moves the map; getFilterString returns this snapshot. setMap must have
        /// been called first, since map is used without a check.
        /// </summary>
        public void saveFilter()
        {
            savedFilters = new CalteZaFilters(filters);
            savedFilters.setStartDate(startDate);
            savedFilters.setEndDate(endDate);
            savedFilters.setDistance(distance);

            // In around-me mode the map centres on placePosition with a radius of distance
            // kilometres, without animation: distance 5 shows a 5 km radius. searchAroundMe is
            // only set true here.
            if (isActiveSlider)
            {

                map.MoveToRegion(MapSpan.FromCenterAndRadius(
                            new Position(placePosition.Latitude, placePosition.Longitude),
                            Distance.FromKilometers(distance)),false);
                searchAroundMe = true;
            }
            else
            {
                // Otherwise a picked place fits the map to its bounding box, animated; with no
                // place the map stays where it is.
                if (place != null)
                {
                    // The first corner pairs box entries 0 and 2 as latitude and longitude and the
                    // second pairs 1 and 3, so the box is read as two latitudes followed by two
                    // longitudes.
                    Bounds b = new Bounds(
                        new Position(place.boundingbox[0], place.boundingbox[2]),
                        new Position(place.boundingbox[1], place.boundingbox[3]));

                    map.MoveToRegion(MapSpan.FromBounds(b), true);
                }
            }
        }

        /// <summary>
        /// Map view supplied by the page through setMap; saveFilter moves it.
        /// </summary>
        public Map map;      
        public void setMap(Map map)
        {
            this.map = map;

        }

        //VIEWMODEL SINGLETON
        public static ExploreViewModel istance;

        /// <summary>
        /// Creates the shared instance on the first call and returns the same object on later
        /// calls.
        /// </summary>
        public static ExploreViewModel getIstance()
        {
            if (istance == null)
            {
                istance = new ExploreViewModel();
            }
            return istance;
        }
        private ApplicationModel _applicationModel;
        /// <summary>
        /// Shared application state holding the favourites, taken from App.Current in the
        /// constructor.
        /// </summary>
        public ApplicationModel applicationModel
        {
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

        private double _clickedStar;
        /// <summary>
        /// Star value for the clicked item, set by setClickedPoi; it is 0.1 rather than 0 when the
        /// average is zero or missing.
        /// </summary>
        public double clickedStar
        {
            get { return _clickedStar; }
            set
            {
                _clickedStar = value;
                OnPropertyChanged("clickedStar");
            }
        }

        /// <summary>
        /// Replaces the events shown for a point of interest. Clear runs on this instance but the
        /// adds go through istance, so it expects to be called on the instance getIstance returned.
        /// A null list leaves the collection empty.
        /// </summary>
        public void AddListEventInPoi(List<EventOccurrence> events)
        {
            
            eventsInPoi.Clear();
            if (events == null)
            { return; }
            
            // Adding each EventOccurrence to a PoiOrEvent collection relies on EventOccurrence
            // being a PoiOrEvent.
            for (int i = 0; i < events.Count; i++)
            {
                istance.eventsInPoi.Add(events[i]);
            }
            
        }
        
        /// <summary>
        /// Builds addToSelected. The detail heart is set from the state before the toggle, so an
        /// item not yet a favourite shows the full heart. Then every on-map item with the same id
        /// and the same name as poiClicked is toggled through swapPoiSelected. If no on-map item
        /// matches, the favourites stay as they were while the icon still changes.
        /// </summary>
        private void setAddToSelected()
        {
            addToSelected = new Command(async () =>
            {
                if (!applicationModel.checkPoiOrEventSelected(poiClicked))
                {
                    SelectedImage = "circle_heart_full.png";
                }
                else
                {
                    SelectedImage = "circle_heart_empty.png";
                }
                for (int i = 0; i < PoiOrEventOnMap.Count; i++)
                {
                    if (PoiOrEventOnMap[i].id == poiClicked.id && PoiOrEventOnMap[i].name.Equals(poiClicked.name))
                    {
                        Console.WriteLine("INDICE I : " + i.ToString() + PoiOrEventOnMap[i].name);
                        swapPoiSelected(PoiOrEventOnMap[i]);
                    }
                }
            });
        }
        /// <summary>
        /// Builds removeFromSelected. It removes poiClicked outright rather than toggling it, then
        /// empties its heart and the heart of the matching on-map item. It resets the toolbar when
        /// no favourite is left and copies the hearts into the filtered list.
        /// </summary>
        private void setRemoveToSelected()
        {
            removeFromSelected = new Command(async () =>
            {
                applicationModel.removePoiFromSelected(poiClicked);
                SelectedImage = "circle_heart_empty.png";
                poiClicked.heart_image = "circle_heart_empty.png";

                // IndexOf returns -1 when the item is not on the map, and the range check then
                // skips the update.
                int index = PoiOrEventOnMap.IndexOf(poiClicked);
                if (index >= 0 && index < PoiOrEventOnMap.Count)
                {
                    PoiOrEventOnMap[index].heart_image = "circle_heart_empty.png";
                }
                if (applicationModel.PoiOrEventSelected.Count == 0)
                {
                    heartToolbar = "heart_button.png";
                    selectedPois = false;
                }
                updateFilteredListHeart();
            });
        }

        /// <summary>
        /// Toggles p in the favourites kept by applicationModel and keeps the icons in step: p's
        /// heart, the matching on-map entry, the toolbar heart with selectedPois, and finally the
        /// filtered list. After an add, a non-zero count switches the toolbar to
        /// selected_heart.png; after a removal, a count of zero switches it back to
        /// heart_button.png.
        /// </summary>
        public void swapPoiSelected(PoiOrEvent p)
        {
            if (!applicationModel.checkPoiOrEventSelected(p))
            {
                p.heart_image = "circle_heart_full.png";
                applicationModel.addPoiToSelected(p);
                int index = PoiOrEventOnMap.IndexOf(p);
                if (index >= 0 && index < PoiOrEventOnMap.Count)
                {
                    PoiOrEventOnMap[index].heart_image = "circle_heart_full.png";
                }
                if (applicationModel.PoiOrEventSelected.Count > 0)
                {
                    heartToolbar = "selected_heart.png";
                    selectedPois = true;
                }
            }
            else
            {
                applicationModel.removePoiFromSelected(p);
                p.heart_image = "circle_heart_empty.png";
                int index = PoiOrEventOnMap.IndexOf(p);
                if (index >= 0 && index < PoiOrEventOnMap.Count)
                {
                    PoiOrEventOnMap[index].heart_image = "circle_heart_empty.png";
                }
                if (applicationModel.PoiOrEventSelected.Count == 0)
                {
                    heartToolbar = "heart_button.png";
                    selectedPois = false;
                }
            }
            updateFilteredListHeart();
            // swapPoiSelected is not a property; listeners to PropertyChanged receive it as a
            // toggle signal.
            OnPropertyChanged("swapPoiSelected");
        }

        // METODI AUTOCOMPLETE PLACE BOX
        private CalteZaFilters savedFilters;
        private string _distanceKM;
        /// <summary>
        /// Text form of distance, kept in step by the distance setter.
        /// </summary>
        public string distanceKM
        {
            get
            {
                return _distanceKM;
            }
            set
            {
                _distanceKM = value;
                OnPropertyChanged("distanceKM");
            }
        }

        /// <summary>
        /// Returns the URL string of the last saved snapshot, so filter changes made after the last
        /// saveFilter are not included.
        /// </summary>
        public string getFilterString()
        {
            return savedFilters.getUrlString();

        }
        TypeAssistant assistant;
        /// <summary>
        /// Called as the place box changes: marks the place box as the source and restarts the
        /// debounce timer. Because one timer serves both boxes, if the name search box changes
        /// within the delay, only the name search runs.
        /// </summary>
        public void placeTextChanged()
        {
            textPositionChanging = true;
            assistant.TextChanged();
        }


        private bool _searchAroundMe;
        /// <summary>
        /// Set true by saveFilter in around-me mode; typing a new place text turns it off again.
        /// </summary>
        public bool searchAroundMe
        {
            get
            {
                return _searchAroundMe;
            }
            set
            {
                _searchAroundMe = value;
                OnPropertyChanged("searchAroundMe");
            }
        }
        

        /// <summary>
        /// Tells assistant_Idled which box was edited last: true for the place box, false for the
        /// name search box.
        /// </summary>
        private bool textPositionChanging;

        //Questa è la funzione che viene invocata ogni quanto il writingtimer scatta
        private async void assistant_Idled(object sender, EventArgs e)
        {
            // la variabile di flag true se l'utente sta cambiando il testo story text
            if (textPositionChanging)
            {
                // No lookup is made when the text equals the picked place's name or holds the "La
                // mia posizione" fallback, since placeSelected or aroundMeClicked put that text
                // there.
                if ((place == null || !placeText.Equals(place.display_name)) && !placeText.Contains("La mia posizione"))
                {
                    if (!placeText.Equals(""))
                    {
                        // Typing a place leaves around-me mode, so a later saveFilter fits the map
                        // to the picked place instead.
                        searchAroundMe = false;
                        isActiveSlider = false;
                        var searched = placeText;
                        var found = await CaltezaAPI.GetNominatimByName(searched);
                        // An answer for text that has changed since leaves the suggestions and
                        // their places as they were.
                        if (found != null && searched == placeText)
                        {
                            placeListNominatim = found;
                            placeList.Clear();
                            // Only the first five results become suggestions, while
                            // placeListNominatim keeps them all in the same order, so suggestion
                            // index i maps to placeListNominatim[i] in placeSelected. Eight
                            // results give five suggestions.
                            for (int i = 0; i < placeListNominatim.Count && i < 5; i++)
                            {
                                placeList.Add(placeListNominatim[i].display_name);
                            }
                            placeListVisibility = true;
                        }
                    }
                    else
                    {
                        // An emptied place box hides the suggestions.
                        placeListVisibility = false;
                    }
                }
            }
            // se il flag è falso l'utente sta cambiando il testo nella barra di ricerca POI
            else
            {
                // Clears the current list, then fills it with on-map items whose name contains the
                // search text, compared in lower case: "port" matches "Porta Nuova".
                filteredPoiOrEvents.Clear();
                if (textPoiSearch != null && !textPoiSearch.Equals(""))
                {
                    foreach (PoiOrEvent p in PoiOrEventOnMap)
                    {
                        if (p.name.ToLower().Contains(textPoiSearch.ToLower()))
                        {
                            filteredPoiOrEvents.Add(p);
                        }
                    }
                }
                else
                {
                    // With no search text the list becomes a new copy of all on-map items, and as
                    // a new collection it is announced through the property setter.
                    filteredPoiOrEvents = new ObservableCollection<PoiOrEvent>(PoiOrEventOnMap);
                }
                // Filtered items take the heart icons of their on-map counterparts.
                updateFilteredListHeart();
            }
        }

        private string _textPoiSearch;
        /// <summary>
        /// Name search text; poiTextChanged must be called after it changes for the list to
        /// refresh.
        /// </summary>
        public string textPoiSearch
        {
            get
            {
                return _textPoiSearch;
            }
            set
            {
                _textPoiSearch = value;
                OnPropertyChanged("textPoiSearch");
            }
        }

        private ObservableCollection<PoiOrEvent> _filteredPoiOrEvents;
        /// <summary>
        /// List shown under the name search; sorting and an empty search replace it as a whole,
        /// while a non-empty search edits it in place.
        /// </summary>
        public ObservableCollection<PoiOrEvent> filteredPoiOrEvents
        {
            get
            {
                return _filteredPoiOrEvents;
            }
            set
            {
                _filteredPoiOrEvents = value;
                OnPropertyChanged("filteredPoiOrEvents");
            }
        }

        /// <summary>
        /// Called as the name search box changes: marks it as the source and restarts the shared
        /// timer.
        /// </summary>
        public void poiTextChanged()
        {
            textPositionChanging = false;
            assistant.TextChanged();
        }


        /// <summary>
        /// Copies heart_image from each on-map item to the same item in the filtered list, found
        /// with IndexOf; items missing from the filtered list are skipped.
        /// </summary>
        public void updateFilteredListHeart()
        {
            
            foreach (PoiOrEvent p in PoiOrEventOnMap)
            {
                int index = filteredPoiOrEvents.IndexOf(p);
                if (index >= 0)
                    filteredPoiOrEvents[index].heart_image = p.heart_image;
            }
        }

        /// <summary>
        /// Recomputes every on-map heart from the favourites held by applicationModel and mirrors
        /// it into the filtered list, for use after the favourites change elsewhere.
        /// </summary>
        public void updateFavourite()
        {
            foreach (PoiOrEvent p in PoiOrEventOnMap)
            {
                if (applicationModel.PoiOrEventSelected.Contains(p))
                {
                    p.heart_image = "circle_heart_full.png";
                }
                else
                {
                    p.heart_image = "circle_heart_empty.png";
                }
                int index = filteredPoiOrEvents.IndexOf(p);
                if (index >= 0)
                    filteredPoiOrEvents[index].heart_image = p.heart_image;
            }
        }
        

        private string _placeText;
        /// <summary>
        /// Text of the place box, set by the user, by placeSelected and by aroundMeClicked.
        /// </summary>
        public string placeText
        {
            get
            {
                return _placeText;
            }
            set
            {
                _placeText = value;
                OnPropertyChanged("placeText");
            }
        }

        /// <summary>
        /// The picked place, from a suggestion or from a reverse lookup of the device location;
        /// null when none is picked or the lookup gave nothing.
        /// </summary>
        NominatimValue place;

        private Position _placePosition;
        /// <summary>
        /// Centre used for the around-me map move; only aroundMeClicked sets it.
        /// </summary>
        public Position placePosition
        {
            get
            {
                return _placePosition;
            }
            set
            {
                _placePosition = value;
                OnPropertyChanged("placePosition");
            }
        }

        /// <summary>
        /// Full result list of the last place search whose text still matched the box.
        /// </summary>
        List<NominatimValue> placeListNominatim;
        
        //questa variabile viene utilizzata per sapere se l'utente ha effettivamente 
        //selezionato la sua posizione, per mostrare o meno i poi visualizzati in mappa
        public bool isAroundMe;


        private bool _placeListVisibility;
        /// <summary>
        /// Shows or hides the suggestion list.
        /// </summary>
        public bool placeListVisibility
        {
            get
            {
                return _placeListVisibility;
            }
            set
            {
                _placeListVisibility = value;
                OnPropertyChanged("placeListVisibility");
            }
        } 
        
        private bool _isActiveSlider;
        /// <summary>
        /// True while around-me mode is on; saveFilter branches on it.
        /// </summary>
        public bool isActiveSlider
        {
            get 
            {
                return _isActiveSlider;
            }
            set 
            {
                _isActiveSlider = value;
                OnPropertyChanged("isActiveSlider");
            }
        }

        private ObservableCollection<string> _placeList;
        /// <summary>
        /// Display names offered as suggestions, at most five.
        /// </summary>
        public ObservableCollection<string> placeList
        {
            get
            {
                return _placeList;
            }
            set
            {
                _placeList = value;
                OnPropertyChanged("placeList");
            }
        }

        /// <summary>
        /// Switches to around-me mode using the device's last known location and fills the place
        /// box. The flags are set before the await and reset if no location is known.
        /// </summary>
        public async void aroundMeClicked()
        {
            placeListVisibility = false;
            isActiveSlider = true;
            isAroundMe = true;
            // This uses the last cached location rather than requesting a new fix; a device with
            // none leaves the search around me off.
            Location l = await Geolocation.GetLastKnownLocationAsync();
            if (l == null)
            {
                isActiveSlider = false;
                isAroundMe = false;
                return;
            }
            placePosition = new Position(l.Latitude, l.Longitude);

            // Reverse lookup of the coordinates. With no answer, place stays null and the box
            // shows the raw coordinates, a text the idle handler recognises and does not search
            // for.
            place = await CaltezaAPI.GetNominatimValue(l.Latitude, l.Longitude);
            if (place != null)
            {
                placeText = place.display_name;
            }
            else
                placeText = "La mia posizione LAT: " + l.Latitude.ToString() + " LON : " + l.Longitude.ToString();
        }

        /// <summary>
        /// index must be a valid suggestion index, from 0 to at most 4, taken from placeList; it
        /// picks the matching entry of placeListNominatim. isActiveSlider is not changed here.
        /// </summary>
        public void placeSelected(int index)
        {
            placeListVisibility = false;
            isAroundMe = false;
            place = placeListNominatim[index];
            placeText = place.display_name;
        }

        /// <summary>
        /// Sorts by name and replaces the list, so the binding sees a single change; a list of zero
        /// or one item is left as it is. Hearts are copied again afterwards.
        /// </summary>
        public void orderListByAlphabet(bool ascending)
        {
            if (filteredPoiOrEvents.Count <= 1)
                return;

            if (ascending)
                filteredPoiOrEvents = new ObservableCollection<PoiOrEvent>(filteredPoiOrEvents.OrderBy(x => x.name));
            else
                filteredPoiOrEvents = new ObservableCollection<PoiOrEvent>(filteredPoiOrEvents.OrderByDescending(x => x.name));

            updateFilteredListHeart();
        }

        /// <summary>
        /// Works like orderListByAlphabet but is keyed on star.
        /// </summary>
        public void orderListByRating(bool ascending)
        {
            if (filteredPoiOrEvents.Count <= 1)
                return;

            if (ascending)
                filteredPoiOrEvents = new ObservableCollection<PoiOrEvent>(filteredPoiOrEvents.OrderBy(x => x.star));
            else
                filteredPoiOrEvents = new ObservableCollection<PoiOrEvent>(filteredPoiOrEvents.OrderByDescending(x => x.star));

            updateFilteredListHeart();
        }

        private DateTime _startDate;
        /// <summary>
        /// Every change of the start date moves minimumDate to the same value.
        /// </summary>
        public DateTime startDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                minimumDate = value.AddDays(0);
                OnPropertyChanged("startDate");
            }
        }

        private DateTime _maximumDate;
        public DateTime maximumDate
        {
            get { return _maximumDate; }
            set
            {
                _maximumDate = value;
                OnPropertyChanged("maximumDate");
            }
        }

        private DateTime _minimumDate;
        public DateTime minimumDate
        {
            get { return _minimumDate; }
            set
            {
                _minimumDate = value;
                OnPropertyChanged("minimumDate");
            }
        }

        private DateTime _endDate;
        public DateTime endDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                OnPropertyChanged("endDate");
            }
        }

        private int _distance;
        /// <summary>
        /// Setting distance also sets distanceKM: 5 gives "5 KM".
        /// </summary>
        public int distance
        {
            get { return _distance; }
            set
            {
                _distance = value;
                distanceKM = value + " KM";
                OnPropertyChanged("distance");
            }
        }

        //campi annalisi delle scelte presenti in sidebar, che si attivano al tocco del pallino
        public PoiOrEvent poiClicked;
        /// <summary>
        /// Live filter set edited by the filter commands; saveFilter copies it into savedFilters.
        /// </summary>
        private CalteZaFilters filters;

        /// <summary>
        /// Kind of the clicked item, set by setClickedPoi.
        /// </summary>
        public CaltezaType type;

        //     VARIABILI DI ESPLORA BINDING
        public ICommand updateCategories { set; get; }
        /// <summary>
        /// Built by setSwapCategoryFilter in the constructor.
        /// </summary>
        public ICommand swapCategoryFilter { set; get; }
        public ICommand updateType { set; get; }
        public ICommand swapTypeFilter { set; get; }
        public ICommand addToSelected { set; get; }
        public ICommand removeFromSelected { set; get; }
        public ICommand updatePinOnMap { set; get; }

    }

    #region TypeAssistant
    /// <summary>
    /// Debounces text input: every TextChanged restarts a single countdown, and Idled fires once
    /// that countdown ends without another change.
    /// </summary>
    public class TypeAssistant
    {
        private Timer waitingTimer;
        /// <summary>
        /// Starts with an empty handler, so raising Idled needs no null check.
        /// </summary>
        public event EventHandler Idled = (a, c) => { };
        public int WaitingMilliSeconds { get; set; }
        /// <summary>
        /// The default delay is 600 ms.
        /// </summary>
        public TypeAssistant(int waitingMilliSeconds = 600)
        {
            WaitingMilliSeconds = waitingMilliSeconds;
            // The timer is created with no due time, so it does not fire until TextChanged arms
            // it. Its callback runs on a thread-pool thread, so Idled is raised on the UI thread.
            waitingTimer = new Timer((p) => Device.BeginInvokeOnMainThread(() => Idled(this, EventArgs.Empty)));
        }
        public void TextChanged()
        {
            // Due time WaitingMilliSeconds with no repeat: with the default delay, changes at 0,
            // 300 and 500 ms fire Idled once, at about 1100 ms.
            waitingTimer.Change(WaitingMilliSeconds, Timeout.Infinite);
        }

    }
    #endregion
}

namespace CalteZa {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CalteZa.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string ERROR {
            get {
                return ResourceManager.GetString("ERROR", resourceCulture);
            }
        }
        
        internal static string EXPLORE { 
            get {
                return ResourceManager.GetString("EXPLORE", resourceCulture);
            }
        }


        internal static string BAG {
            get {
                return ResourceManager.GetString("BAG", resourceCulture);
            }
        }

        internal static string ITINERARY { 
            get {
                return ResourceManager.GetString("ITINERARY", resourceCulture);
            }
        }
        
        internal static string CONNECTIONS {
            get { 
                return ResourceManager.GetString("CONNECTIONS", resourceCulture);
            }
        }
        
        internal static string PROFILE {
            get {
                return ResourceManager.GetString("PROFILE", resourceCulture);
            }
        }
        
        internal static string CALTEZA {
            get {
                return ResourceManager.GetString("CALTEZA", resourceCulture);
            }
        }
        
        internal static string SCAN {
            get {
                return ResourceManager.GetString("SCAN", resourceCulture);
            }
        }
        
        internal static string EXIT {
            get {
                return ResourceManager.GetString("EXIT", resourceCulture);
            }
        }
        
        internal static string TOTEM_CONNECT {
            get {
                return ResourceManager.GetString("TOTEM_CONNECT", resourceCulture);
            }
        }
        
        internal static string TOTEM_DISCONNECT {
            get {
                return ResourceManager.GetString("TOTEM_DISCONNECT", resourceCulture);
            }
        }
        
        internal static string TOTEM_CREATE_CONNECTION {
            get {
                return ResourceManager.GetString("TOTEM_CREATE_CONNECTION", resourceCulture);
            }
        }
        
        internal static string TOTEM_CONNECTED {
            get {
                return ResourceManager.GetString("TOTEM_CONNECTED", resourceCulture);
            }
        }

        internal static string TOTEM_DISCONNECTED {
            get {
                return ResourceManager.GetString("TOTEM_DISCONNECTED", resourceCulture);
            }
        }
        
        internal static string TOTEM_MESSAGE_EXPERIENCE {
            get {
                return ResourceManager.GetString("TOTEM_MESSAGE_EXPERIENCE", resourceCulture);
            }
        }
        
        internal static string TOTEM_IS_BUSY {
            get {
                return ResourceManager.GetString("TOTEM_IS_BUSY", resourceCulture);
            }
        }

        internal static string ROOM_TYPE_CORRIDOR {
            get {
                return ResourceManager.GetString("ROOM_TYPE_CORRIDOR", resourceCulture);
            }
        }
        
        internal static string ROOM_TYPE_ROOM {
            get {
                return ResourceManager.GetString("ROOM_TYPE_ROOM", resourceCulture);
            }
        }
        
        internal static string ROOM_TYPE_STRAIR {
            get {
                return ResourceManager.GetString("ROOM_TYPE_STRAIR", resourceCulture);
            }
        }

        internal static string ITINERARY_BTN_TEXT {
            get {
                return ResourceManager.GetString("ITINERARY_BTN_TEXT", resourceCulture);
            }
        }
        
        internal static string REVIEWS_BTN_TEXT {
            get {
                return ResourceManager.GetString("REVIEWS_BTN_TEXT", resourceCulture);
            }
        }
        
        internal static string EVENT_LIST_IN_POI {
            get {
                return ResourceManager.GetString("EVENT_LIST_IN_POI", resourceCulture);
            }
        }
        
        internal static string ADDRESS {
            get {
                return ResourceManager.GetString("ADDRESS", resourceCulture);
            }
        }
        
        internal static string OPENINGTIME {
            get {
                return ResourceManager.GetString("OPENINGTIME", resourceCulture);
            }
        }

        internal static string SPECIALOPENING {
            get {
                return ResourceManager.GetString("SPECIALOPENING", resourceCulture);
            }
        }
        
        internal static string CLOSED {
            get {
                return ResourceManager.GetString("CLOSED", resourceCulture);
            }
        }
        
        internal static string OPEN {
            get {
                return ResourceManager.GetString("OPEN", resourceCulture);
            }
        }
        
        internal static string CONTACT {
            get {
                return ResourceManager.GetString("CONTACT", resourceCulture);
            }
        }

        internal static string WEBSITE {
            get {
                return ResourceManager.GetString("WEBSITE", resourceCulture);
            }
        }
        
        internal static string CREATE_TOURPLAN {
            get {
                return ResourceManager.GetString("CREATE_TOURPLAN", resourceCulture);
            }
        }
        
        internal static string CREATE_ITINERARY {
            get {
                return ResourceManager.GetString("CREATE_ITINERARY", resourceCulture);
            }
        }
        
        internal static string CREATION_TOURPLAN_TITLE {
            get {
                return ResourceManager.GetString("CREATION_TOURPLAN_TITLE", resourceCulture);
            }
        }

        internal static string CREATION_ITINERARY_SUBTITLE {
            get {
                return ResourceManager.GetString("CREATION_ITINERARY_SUBTITLE", resourceCulture);
            }
        }
        
        internal static string CREATION_TOURPLAN_SUBTITLE {
            get {
                return ResourceManager.GetString("CREATION_TOURPLAN_SUBTITLE", resourceCulture);
            }
        }
        
        internal static string SELECT_DEPARTURE_DAY {
            get {
                return ResourceManager.GetString("SELECT_DEPARTURE_DAY", resourceCulture);
            }
        }
        
        internal static string SELECT_ARRIVAL_DAY {
            get {
                return ResourceManager.GetString("SELECT_ARRIVAL_DAY", resourceCulture);
            }
        }
        
        internal static string SELECT_DEPARTURE_DAY_TOUR {
            get {
                return ResourceManager.GetString("SELECT_DEPARTURE_DAY_TOUR", resourceCulture);
            }
        }
        
        internal static string SELECT_ARRIVAL_DAY_TOUR {
            get {
                return ResourceManager.GetString("SELECT_ARRIVAL_DAY_TOUR", resourceCulture);
            }
        }
        
        internal static string SELECT_DEPARTURE_PLACE {
            get {
                return ResourceManager.GetString("SELECT_DEPARTURE_PLACE", resourceCulture);
            }
        }
        
        internal static string SELECT_ARRIVAL_PLACE {
            get {
                return ResourceManager.GetString("SELECT_ARRIVAL_PLACE", resourceCulture);
            }
        }

        internal static string EMPTY_TOURPLAN_TITLE {
            get {
                return ResourceManager.GetString("EMPTY_TOURPLAN_TITLE", resourceCulture);
            }
        }
        
        internal static string EMPTY_TOURPLAN_SUBTITLE {
            get {
                return ResourceManager.GetString("EMPTY_TOURPLAN_SUBTITLE", resourceCulture);
            }
        }
        
        internal static string ITINERARY_IS_ACTIVE {
            get {
                return ResourceManager.GetString("ITINERARY_IS_ACTIVE", resourceCulture);
            }
        }

        internal static string ITINERARY_IS_NOT_ACTIVE {
            get {
                return ResourceManager.GetString("ITINERARY_IS_NOT_ACTIVE", resourceCulture);
            }
        }
        
        internal static string ACTIVATE_ITINERARY {
            get {
                return ResourceManager.GetString("ACTIVATE_ITINERARY", resourceCulture);
            }
        }
        
        internal static string DEACTIVATE_ITINERARY {
            get {
                return ResourceManager.GetString("DEACTIVATE_ITINERARY", resourceCulture);
            }
        }
        
        internal static string SELECT_DEPARTURE_TIME_TOUR {
            get {
                return ResourceManager.GetString("SELECT_DEPARTURE_TIME_TOUR", resourceCulture);
            }
        }
        
        internal static string SELECT_ARRIVAL_TIME_TOUR {
            get {
                return ResourceManager.GetString("SELECT_ARRIVAL_TIME_TOUR", resourceCulture);
            }
        }
        
        internal static string searchByPlaceAndAroundMeLabel {
            get {
                return ResourceManager.GetString("searchByPlaceAndAroundMeLabel", resourceCulture);
            }
        }
        
        internal static string aroundMeLabel {
            get {
                return ResourceManager.GetString("aroundMeLabel", resourceCulture);
            }
        }
        
        internal static string distanceSelectionLabel {
            get {
                return ResourceManager.GetString("distanceSelectionLabel", resourceCulture);
            }
        }
        
        internal static string searchByDate {
            get {
                return ResourceManager.GetString("searchByDate", resourceCulture);
            }
        }
        
        internal static string searchStartDate {
            get {
                return ResourceManager.GetString("searchStartDate", resourceCulture);
            }
        }
        
        internal static string searchEndDate {
            get {
                return ResourceManager.GetString("searchEndDate", resourceCulture);
            }
        }
        
        internal static string searchByType {
            get {
                return ResourceManager.GetString("searchByType", resourceCulture);
            }
        }
        
        internal static string searchByCategory {
            get {
                return ResourceManager.GetString("searchByCategory", resourceCulture);
            }
        }
        
        internal static string suggestionSystemLabel {
            get {
                return ResourceManager.GetString("suggestionSystemLabel", resourceCulture);
            }
        }
    }
}

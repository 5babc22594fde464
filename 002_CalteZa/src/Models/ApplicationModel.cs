/*
 * Holds the app's shared session and trip-planning state as bindable properties, and each setter
 * raises PropertyChanged under its property name. login calls CaltezaAPI.Login, then calls GetMe
 * with the returned token, records a UserLog on App.logUserAction, sets the two authentication
 * flags and stores the credentials. updateImage and updateData reuse the stored token and replace
 * me only when the server returns a profile. logout clears auth, stamps the logout time, sends any
 * pending actions and deletes the stored credentials. Selected places and events live in an
 * ObservableCollection, and membership in it is decided by matching id and name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CalteZa.Utils;

namespace CalteZa.Models
{
    public class ApplicationModel : BaseModel
    {
        private Authentication _auth;
        private Me _me;
        private User _user;
        private bool _authenticated;
        private bool _notAuthenticated;
        private DateTime _departureDate;
        private DateTime _arrivalDate;
        private TimeSpan _arrivalTime;
        private TimeSpan _departureTime;
        private GeoPosition _departurePoint;
        private GeoPosition _arrivalPoint;
        private string _itineraryAlias;
        /// <summary>
        /// The constructor starts this as an empty collection; addPoiToSelected and
        /// removePoiFromSelected change it and skip entries whose id and name already match.
        /// </summary>
        private ObservableCollection<PoiOrEvent> _poiOrEventSelected;
        public ObservableCollection<PoiOrEvent> PoiOrEventSelected
        {
            get
            {
                return this._poiOrEventSelected;
            }
            set
            {
                this._poiOrEventSelected = value;
                this.OnPropertyChanged("PoiOrEventSelected");
            }
        }

        public Authentication auth
        {
            get
            {
                return this._auth;
            }
            set
            {
                this._auth = value;
                this.OnPropertyChanged("auth");
            }
        }

        public Me me
        {
            get
            {
                return this._me;
            }
            set
            {
                this._me = value;
                OnPropertyChanged("me");
            }
        }

        public string itineraryAlias
        {
            get
            {
                return this._itineraryAlias;
            }
            set
            {
                this._itineraryAlias = value;
                this.OnPropertyChanged("itineraryAlias");
            }
        }

        /// <summary>
        /// Paired with notAuthenticated as its opposite: the constructor, login and logout each set
        /// both flags together, but the setters themselves don't enforce the pairing.
        /// </summary>
        public bool authenticated
        {
            get
            {
                return this._authenticated;
            }
            set
            {
                this._authenticated = value;
                this.OnPropertyChanged("authenticated");
            }
        }

        public bool notAuthenticated
        {
            get
            {
                return _notAuthenticated;
            }
            set
            {
                _notAuthenticated = value;
                OnPropertyChanged("notAuthenticated");
            }
        }

        public DateTime departureDate 
        {
            get 
            {
                return _departureDate;
            }
            set
            {
                _departureDate = value;
                OnPropertyChanged("departureDate");
            }
        }
        public DateTime arrivalDate
        {
            get
            {
                return _arrivalDate;
            }
            set
            {
                _arrivalDate = value;
                OnPropertyChanged("arrivalDate");
            }
        }
        public TimeSpan arrivalTime
        {
            get
            {
                return _arrivalTime;
            }
            set
            {
                _arrivalTime = value;
                OnPropertyChanged("arrivalTime");
            }
        }
        public TimeSpan departureTime
        {
            get
            {
                return _departureTime;
            }
            set
            {
                _departureTime = value;
                OnPropertyChanged("departureTime");
            }
        }
        public GeoPosition departurePoint
        {
            get
            {
                return _departurePoint;
            }
            set
            {
                _departurePoint = value;
                OnPropertyChanged("departurePoint");
            }
        }
        public GeoPosition arrivalPoint
        {
            get
            {
                return _arrivalPoint;
            }
            set
            {
                _arrivalPoint = value;
                OnPropertyChanged("arrivalPoint");
            }
        }

        public ApplicationModel()
        {
            authenticated = false;
            notAuthenticated = true;
            this.PoiOrEventSelected = new ObservableCollection<PoiOrEvent>();
        }

        /// <summary>
        /// Linear scan that treats an entry as already selected only when both id and name match,
        /// so two items sharing id 5 but with different names count as distinct. A stored entry
        /// with a null name throws on Equals.
        /// </summary>
        public bool checkPoiOrEventSelected(PoiOrEvent poi)
        {
            for (int i = 0; i < PoiOrEventSelected.Count; i++)
            {
                if (PoiOrEventSelected[i].id == poi.id && PoiOrEventSelected[i].name.Equals(poi.name))
                {
                    return true;
                }
            }
            return false;
        }

        public void addPoiToSelected(PoiOrEvent poi)
        {
            if (!checkPoiOrEventSelected(poi))
            {
                PoiOrEventSelected.Add(poi);
                // Raised with the method name instead of a property name, in addition to the
                // collection's own CollectionChanged.
                this.OnPropertyChanged("addPoiToSelected");
            }
        }

        public void removePoiFromSelected(PoiOrEvent poi)
        {
            if (checkPoiOrEventSelected(poi))
            {
                PoiOrEventSelected.Remove(poi);
                this.OnPropertyChanged("removePoiFromSelected");
            }
        }

        /// <summary>
        /// Returns false on any exception, and also when the server gives no token.
        /// </summary>
        public async Task<bool> login(String username, string password)
        {
            try
            {

                // auth is assigned before the token check, so after a failed login it may hold a
                // response that has no token.
                auth = await CaltezaAPI.Login(username, password);
                if (auth != null && auth.token != null)
                {
                    me = await CaltezaAPI.GetMe(auth.token);
                    
                    // me.user_data.id is read here, so a null profile from GetMe throws, and login
                    // returns false with both flags unchanged.
                    App.logUserAction.user = new UserLog { id = me.user_data.id, login = DateTime.Now.ToString(), logout = null };
                    authenticated = true;
                    notAuthenticated = false;
                    // Credentials are saved only after the profile and the flags are in place.
                    CredentialUtility.SaveCredentials(username, password);

                    return true;

                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Needs the token from a prior login. this.me.user_data is dereferenced, so a missing
        /// profile ends in the catch and yields false.
        /// </summary>
        public async Task<bool> updateImage(Plugin.Media.Abstractions.MediaFile mediaFile)
        {
            if (auth != null)
            {
                try
                {
                    Me updatedMe = await CaltezaAPI.UpdateImage(auth.token, this.me.user_data, mediaFile);
                    // A null reply is turned into an exception so it lands in the same catch as
                    // network errors; it returns false and leaves me untouched.
                    if (updatedMe == null)
                        throw new Exception("Error 500");
                    this.me = updatedMe;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Same pattern as updateImage: sends the edited User through UpdateMe and replaces me only
        /// with a non-null reply.
        /// </summary>
        public async Task<bool> updateData(User user)
        {
            if (auth != null)
            {
                try
                {
                    Me updatedMe = await CaltezaAPI.UpdateMe(auth.token, user);
                    if (updatedMe == null)
                        throw new Exception("Error 500");
                    this.me = updatedMe;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Declared async void, so callers can't await the log upload or see its failures. auth and
        /// both flags are reset first, before any awaiting.
        /// </summary>
        public async void logout()
        {
            this.auth = null;
            authenticated = false;
            notAuthenticated = true;

            if(App.logUserAction != null && App.logUserAction.user != null)
            {
                App.logUserAction.user.logout = DateTime.Now.ToString();
            }

            // Pending actions are sent only when there are any, and credentials are deleted after
            // the upload attempt finishes.
            if (App.logUserAction.actions != null && App.logUserAction.actions.Count > 0)
            {
                await App.logUserAction.sendLog();
            }
            CredentialUtility.DeleteCredentials();
        }
        
    }
}

/*
 * Binds a Xamarin.Forms page to the signed-in user's profile: sign-in, sign-out, the adults, young
 * people and children counters, and the chosen categories and transport means. The constructor
 * calls load, which takes the shared ApplicationModel from the running App, fills the bound
 * properties through setUserData when a session already exists, and then builds every command.
 * setUserData copies the preferences object and the lists from applicationModel.me into bound
 * properties, and runs again after each sign-in and each save. The counter commands and the
 * selectedItem command turn on isVisibleButtonModify, and sendUserModify saves the edited
 * preferences and turns it off when the save succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Newtonsoft.Json;
using CalteZa.Models;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    public class UserViewModel : UserPreferenceViewModel
    {
        /// <summary>
        /// Kept so the commands can show or hide the page's boxLoading overlay and open its alerts.
        /// </summary>
        BasePage page;
        private ApplicationModel _applicationModel;
        /// <summary>
        /// These three counters mirror userPreferences.adults, young_people and child, so bound
        /// views refresh when a counter command changes them.
        /// </summary>
        private int _adults;
        private int _young_people;
        private int _children;
        private bool _isVisibleButtonModify;
        private bool _loading;
        private string _title;
        private ObservableCollection<Category> _categories;
        private ObservableCollection<TransportMeans> _transportmeans;
        private UserPreferences _userPreferences;

        public ApplicationModel applicationModel { get => _applicationModel; set { _applicationModel = value; OnPropertyChanged("applicationModel"); } }
        public int adults { get => _adults; set { _adults = value; OnPropertyChanged("adults"); } }
        public int young_people { get => _young_people; set { _young_people = value; OnPropertyChanged("young_people"); } }
        public int children { get => _children; set { _children = value; OnPropertyChanged("children"); } }
        public bool isVisibleButtonModify { get => _isVisibleButtonModify; set { _isVisibleButtonModify = value; OnPropertyChanged("isVisibleButtonModify"); } }
        public ICommand sendUserModify { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public bool loading { get { return _loading; } set { _loading = value; OnPropertyChanged("loading"); } }
        public ICommand login { get; set; }
        public ICommand logout { get; set; }
        public ICommand adultsPlus { get; set; }
        public ICommand youngPeoplePlus { get; set; }
        public ICommand childrenPlus { get; set; }
        public ICommand adultsMinus { get; set; }
        public ICommand youngPeopleMinus { get; set; }
        public ICommand childrenMinus { get; set; }
        public ICommand selectedItem { get; set; }
        public string title { get => _title; set { _title = value; OnPropertyChanged("title"); } }
        public ObservableCollection<Category> Categories
        {
            get => _categories;
            set
            {
                _categories = value;
                OnPropertyChanged("Categories");
            }
        }

        public ObservableCollection<TransportMeans> transportmeans { get => _transportmeans; set { _transportmeans = value; OnPropertyChanged("transportmeans"); } }
        public UserPreferences userPreferences { get => _userPreferences; set { _userPreferences = value; OnPropertyChanged("userPreferences"); } }

        /// <summary>
        /// The title is set to "Login" before load runs, so that load can replace it with the
        /// welcome text when a session already exists.
        /// </summary>
        public UserViewModel(BasePage page)
        {
            title = "Login";
            this.page = page;
            load();
        }

        /// <summary>
        /// load is public and creates new command instances each time it runs, so calling it again
        /// replaces the commands the view is bound to.
        /// </summary>
        public void load()
        {
            applicationModel = ((App)App.Current).applicationModel;

            if (!applicationModel.notAuthenticated)
            {
                setUserData();
            }

            setLogin();
            setLogout();
            setSetButtonMinusPlus();
            setAddCategoryPreference();
            setAddTransportMeansPreference();
            setRemoveCategoryPreference();
            setRemoveTransportMeansPreference();
        }

        /// <summary>
        /// These four commands fill command properties that this class inherits. They pass the
        /// tapped item straight to userPreferences, so they rely on setUserData having run first.
        /// </summary>
        private void setRemoveTransportMeansPreference()
        {
            removeTransportMeans = new Command<TransportMeans>(async (TransportMeans key) =>
            {
                userPreferences.removeTransportMeans(key);
                
            });
        }

        private void setRemoveCategoryPreference()
        {
            removeCategory = new Command<Category>(async (Category key) =>
            {
                userPreferences.removeCategory(key);
            });
        }

        private void setAddTransportMeansPreference()
        {
            addTransportMeans = new Command<TransportMeans>(async (TransportMeans key) =>
            {
                userPreferences.addTransportMeans(key);
                
            });
        }

        private void setAddCategoryPreference()
        {
            addCategory = new Command<Category>(async (Category key) =>
            {
                userPreferences.addCategory(key);
            });
        }

        private void setLogin()
        {
            // If login succeeds, the view is filled from the new session. If it fails, the overlay
            // is hidden before the alert so the message is not covered. In both cases the overlay
            // is hidden again and loading is cleared at the end.
            login = new Command(async () =>
            {
                loading = true;
                page.boxLoading.IsVisible = true;

                if (await applicationModel.login(username, password))
                {
                    setUserData();
                    // A new sign-in has nothing to save yet, whatever an earlier session left.
                    isVisibleButtonModify = false;
                }
                else
                {
                    page.boxLoading.IsVisible = false;
                    await page.DisplayAlert("Ops!", "Login fallito", "ok");
                }

                page.boxLoading.IsVisible = false;
                loading = false;
            });
        }

        private void setUserData()
        {
            // The title is built from auth.user.name, but the preferences and lists are read from
            // me.
            title = "Benvenuto " + applicationModel.auth.user.name;

            // When no preferences are stored, an empty UserPreferences is used, so the counter and
            // list commands always have an object to change.
            if (applicationModel.me.user_data.preferences != null)
            {
                userPreferences = applicationModel.me.user_data.preferences;
            }
            else
            {
                userPreferences = new UserPreferences();
            }

            this.adults = userPreferences.adults;
            this.young_people = userPreferences.young_people;
            this.children = userPreferences.child;

            // When me.categories is null, Categories is left as it was and only a console message
            // is written. When transport_means is null, transportmeans is also left unchanged.
            if (applicationModel.me.categories != null)
            {
                Categories = new ObservableCollection<Category>(applicationModel.me.categories);
            }
            else
            {
                Console.WriteLine("ERRORE CATEGORIES APPLICATION MODEL ME VUOTA");
            }

            if (applicationModel.me.transport_means != null)
            {
                transportmeans = new ObservableCollection<TransportMeans>(applicationModel.me.transport_means);
            }
        }

        private void setLogout()
        {
            // Only the "Si" choice signs out. userPreferences and the bound lists are not cleared
            // here.
            logout = new Command(async () =>
            {
                if (await page.DisplayAlert("Vuoi veramente uscire?", "", "Si", "No"))
                {
                    title = "Login";
                    applicationModel.logout();
                }
            });
        }

        private void setSetButtonMinusPlus()
        {
            // Each minus and plus pair keeps its count between 0 and 30. The check reads the
            // userPreferences field, then updates that field and the bound mirror together, so
            // both stay equal. For example, with adults at 30, adultsPlus does nothing; with
            // adults at 0, adultsMinus does nothing.
            adultsMinus = new Command(() =>
            {
                if (userPreferences.adults > 0)
                {
                    userPreferences.adults--;
                    this.adults--;
                    this.isVisibleButtonModify = true;
                }
            });
            adultsPlus = new Command(() =>
            {
                if (userPreferences.adults < 30)
                {
                    userPreferences.adults++;
                    this.adults++;
                    this.isVisibleButtonModify = true;
                }
            });

            youngPeopleMinus = new Command(() =>
            {
                if (userPreferences.young_people > 0)
                {
                    userPreferences.young_people--;
                    this.young_people--;
                    this.isVisibleButtonModify = true;
                }
            });
            youngPeoplePlus = new Command(() =>
            {
                if (userPreferences.young_people < 30)
                {
                    userPreferences.young_people++;
                    this.young_people++;
                    this.isVisibleButtonModify = true;
                }
            });

            childrenMinus = new Command(() =>
            {
                if (userPreferences.child > 0)
                {
                    userPreferences.child--;
                    this.children--;
                    this.isVisibleButtonModify = true;
                }
            });
            childrenPlus = new Command(() =>
            {
                if (userPreferences.child < 30)
                {
                    userPreferences.child++;
                    this.children++;
                    this.isVisibleButtonModify = true;
                }
            });

            // The edited preferences object is assigned to me.user_data before the update, so the
            // local user data holds the edits even if the server call fails.
            sendUserModify = new Command(async () =>
            {
                loading = true;
                page.boxLoading.IsVisible = true;
                var user = applicationModel.me.user_data;
                user.preferences = userPreferences;
               

                // If the update fails, isVisibleButtonModify stays true, so the save button
                // remains available for another try.
                if (await applicationModel.updateData(user))
                {
                    page.boxLoading.IsVisible = false;
                    this.isVisibleButtonModify = false;
                    await page.DisplayAlert("Profilo modificato!", "Il tuo profilo è stato modificato correttamente.", "ok");
                }
                else
                {
                    page.boxLoading.IsVisible = false;
                    await page.DisplayAlert("Ops!", "Ci sono stati problemi durante la fase di caricamento dei dati. Prova più tardi", "ok");
                }

                // setUserData runs after either outcome. It reads the preferences back from
                // me.user_data, which now holds this same object, and resets the bound counters to
                // match it. loading is cleared only after that.
                setUserData();
                loading = false;
            });

            // Selecting any item marks the profile as changed and shows the save button.
            selectedItem = new Command(() =>
            { 
                if(!isVisibleButtonModify)
                {
                    this.isVisibleButtonModify = true;
                }
            });

        }

        /// <summary>
        /// Both getters pass the item to the contains overload of userPreferences for its type, so
        /// they also need setUserData to have run first.
        /// </summary>
        public bool getSettedCategory(Category c)
        {
            return userPreferences.contains(c);
        }

        public bool getSettedTransportMeans(TransportMeans t)
        {
            return userPreferences.contains(t);
        }

    }
}

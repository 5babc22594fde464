/*
 * Holds the signed-in user's bag for a view. It reads the app-wide application model and fetches
 * the bag from the API with the stored auth token. After a successful item or itinerary deletion
 * it fetches the whole bag again, so bound views show the server's state. Each setter raises a
 * change notification under the property's own name.
 */
using System;
using System.Threading.Tasks;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    public class BagViewModel:BaseViewModel
    {
        private ApplicationModel _applicationModel;
        public ApplicationModel applicationModel
        {
            set
            {
                _applicationModel = value;
                OnPropertyChanged("applicationModel");
            }

            get
            {
                return this._applicationModel;
            }
        }

        private Bag _bag;
        public Bag bag
        {
            set
            {
                _bag = value;
                OnPropertyChanged("bag");
            }

            get
            {
                return this._bag;
            }
        }
        private bool _logged;
        public bool logged
        {
            set
            {
                _logged = value;
                OnPropertyChanged("logged");
            }

            get
            {
                return this._logged;
            }
        }

        public BagViewModel()
        {
           
            this.applicationModel = ((App)Application.Current).applicationModel;
            // This flag is copied once at construction, so a later login or logout in the
            // application model does not update it.
            this.logged = applicationModel.authenticated;
        }

        public async Task getBag()
        {
            // This replaces the whole bag object, so every binding to bag refreshes, not just the
            // changed entries.
            this.bag = await CaltezaAPI.GetBag(this.applicationModel.auth.token);
        }

		public async Task deleteItem(int id)
		{
            bool deleted = await CaltezaAPI.DeleteItem(id, this.applicationModel.auth.token);
            // If the delete fails, the bag is left as it was and is not fetched again.
            if(deleted)
            {
                this.bag = await CaltezaAPI.GetBag(this.applicationModel.auth.token);
            }
		}

        public async Task deleteItinerary(int id)
        {
            bool deleted = await CaltezaAPI.DeleteItinerary(id, this.applicationModel.auth.token);
            if (deleted)
            {
                this.bag = await CaltezaAPI.GetBag(this.applicationModel.auth.token);
            }
        }
    }
}

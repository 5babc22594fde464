/*
 * Exposes the shared application model, which holds the selected points of interest and events,
 * plus a loading flag that changes only when set from outside.
 */
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    public class SelectedPoiViewModel : BaseViewModel
    {

        private ApplicationModel _applicationModel;

        private bool _loading;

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

        public bool loading
        {
            get
            {
                return _loading;
            }
            set
            {
                _loading = value;
                OnPropertyChanged("loading");
            }
        }

        public SelectedPoiViewModel()
        {
            // The same instance the App holds, so selections made in PoiEventViewModel appear
            // here.
            applicationModel = ((App)Application.Current).applicationModel;

        }
    }
}

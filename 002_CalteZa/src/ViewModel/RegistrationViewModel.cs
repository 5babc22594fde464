/*
 * Holds the registration form fields and sends them in one call, returning the service's result
 * text for the page to show. While the call runs, both the loading flag and the page's loading box
 * are on.
 */
using System;
using System.Threading.Tasks;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    public class RegistrationViewModel:BaseViewModel
    {

        private BasePage page;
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
        /// <summary>
        /// Plain auto-properties with no change notice: the view writes them, nothing here updates
        /// the view.
        /// </summary>
        public String name { get; set; }
        public String surname { get; set; }
        public String email { get; set; }
        public String password { get; set; }
        public String password_confirmation { get; set; }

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

        public RegistrationViewModel(BasePage page)
        {
            this.page = page;
            applicationModel = ((App)Application.Current).applicationModel;
        }

        /// <summary>
        /// Fields are sent exactly as bound, with no checking done here. If the call fails, the
        /// result is the service's unavailability message.
        /// </summary>
        public async Task<string> register()
        {
            loading = true;
          
            page.boxLoading.IsVisible = true;
            string registrationResult;
            try
            {
                registrationResult = await CaltezaAPI.register(name, surname, email, password, password_confirmation);
            }
            catch (Exception)
            {
                registrationResult = "Servizio non disponibile";
            }
            
            // Every exception from the call is caught above, so the loader is hidden on both
            // outcomes.
            page.boxLoading.IsVisible = false;
            loading = false;
            return registrationResult;

        }
    }



}

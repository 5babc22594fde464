/*
 * Logs the user in as soon as the view model is built, if the shared application model is not yet
 * authenticated, and exposes a loading flag while that runs.
 */
using System;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    public class EditProfileViewModel:BaseViewModel
    {
        private ApplicationModel _applicationModel;
        private string username;
        private string password;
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

        private bool _loading;
        public bool loading
        {
            set
            {
                _loading = value;
                OnPropertyChanged("loading");
            }
            get
            {
                return _loading;
            }
        }


        public EditProfileViewModel(string user,string pass)
        {
            this.username = user;
            this.password = pass;
            this.applicationModel = ((App)Application.Current).applicationModel;
            this.login();
        }
        public EditProfileViewModel()
        {
            this.applicationModel = ((App)Application.Current).applicationModel;
            this.login();

        }
        /// <summary>
        /// Both constructors start this without awaiting it, so a constructor returns before login
        /// ends and loading stays true until then. The parameterless constructor leaves username
        /// and password null, and they are passed on as they are.
        /// </summary>
        private async void login()
        {
            this.loading = true;
            if (!this.applicationModel.authenticated)
            {
                await applicationModel.login(this.username, this.password);
            }
            this.loading = false;
        }

    }
}

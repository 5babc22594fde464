/*
 * Loads the current user's recommendations once, when the view model is built, and exposes them as
 * an observable collection. The page it is given shows a loading box during the request and an
 * alert if anything fails.
 */
using System;
using System.Collections.ObjectModel;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.Views;
using Xamarin.Forms;


namespace CalteZa.ViewModel
{
    public class RecommendationsViewModel:BaseViewModel
    {


        /// <summary>
        /// Supplies the loading box and the alert dialog.
        /// </summary>
        private BasePage page;

        private ApplicationModel _applicationModel;
        private ObservableCollection<Recommendation> _recommendations;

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

        public ObservableCollection<Recommendation> Recommendations
        {
            get { return _recommendations; }
            set
            {
                _recommendations = value;
                OnPropertyChanged("Recommendations");
            }
        }



       

        public RecommendationsViewModel (BasePage page)
        {
            this.page = page;
            applicationModel = ((App)Application.Current).applicationModel;
            // async void started from the constructor: it returns at the first await, so
            // Recommendations stays null until the request ends.
            loadRecommendations();
           
        }

        //== RECUPERO TUTTE LE RECOMANDATIONS DI UN UTENTE
        private async void loadRecommendations()
        {
            page.boxLoading.IsVisible = true; 
            try
            {
                // Any failure, including a missing me or user_data, leaves Recommendations null
                // and is told to the user; finally always hides the loader.
                RecommenderSystem recommenderSystem = await CaltezaAPI.GetRecommendations(applicationModel.me.user_data.id);
                // Copies the list into a bindable collection; a null list throws here and ends in
                // the alert.
                Recommendations = new ObservableCollection<Recommendation>(recommenderSystem.recommendations);
            }
            catch (Exception)
            {
                await page.DisplayAlert(AppResources.ERROR, "Servizio non disponibile", "OK");
            }
            finally
            {
                page.boxLoading.IsVisible = false;
            }
        }

    }

}

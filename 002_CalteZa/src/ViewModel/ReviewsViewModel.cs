/*
 * Shows the reviews of one item a page at a time. The constructor starts loading the first page;
 * the next and previous methods replace reviews with the page fetched from the URL held in the
 * current page. The reviews setter recomputes both button flags, so every load keeps them in step.
 */
using System;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;
using CalteZa.Views;

namespace CalteZa.ViewModel
{
    public class ReviewsViewModel:BaseViewModel
    {

        private ApplicationModel _applicationModel;

        private Reviews _reviews;
        /// <summary>
        /// id and type pick the item whose first page is requested.
        /// </summary>
        int id;

        CaltezaType type;

        private bool _nextPageEnabled;
        private bool _prevPageEnabled;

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

        public Reviews reviews
        {
            get { return _reviews; }
            set
            {
                _reviews = value;
                OnPropertyChanged("reviews");
                // Each page sets the buttons anew: no reviews (the request failed) leaves both off,
                // and the last page turns the next button off.
                nextPageEnabled = value != null && value.next_page_url != null;
                prevPageEnabled = value != null && value.prev_page_url != null;
            }
        }

    
        public ReviewsViewModel(int id, CaltezaType type)
        {
            applicationModel = ((App)Application.Current).applicationModel;
            this.id = id;
            this.type = type;
            // async void: returns before the first page arrives, so reviews is null until then.
            getReviews();
        }

        public async void getReviews()
        {
            reviews = await CaltezaAPI.GetReviews(id, type);
        }

        public async void getNextPageReview()
        {
            // Needs a loaded page with a next URL; with reviews still null this throws, so callers
            // rely on nextPageEnabled.
            reviews = await CaltezaAPI.GetPageReviews(reviews.next_page_url);
        }

        public async void getPrevPageReview()
        {
            // Same rule with the previous URL and prevPageEnabled.
            reviews = await CaltezaAPI.GetPageReviews(reviews.prev_page_url);
        }
    }
}

/*
 * Backs the detail screen of one point of interest or event. It loads its reviews, toggles the
 * item in the shared favourites list of the application model and mirrors the heart state into the
 * explore view model's single instance, plays the audio of the item's first content, and lets an
 * authenticated user write or update a review. The review commands are built in the constructor;
 * playAudio only exists after setAudio is called with an item that has audio. id and type identify
 * the item for every review call.
 */
using System;
using System.Windows.Input;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using MediaManager;

namespace CalteZa.ViewModel
{
    public class PoiEventViewModel : CategoryViewModel
    {
         
        int id;
        CaltezaType type;

        /// <summary>
        /// Nothing in this class changes SelectedImage after this default.
        /// </summary>
        private string _SelectedImage = "circle_heart_full.png";
        private bool _selectedPois;
        private PoiOrEvent _poi;
        /// <summary>
        /// Overwritten in the constructor with the explore view model's current icon.
        /// </summary>
        private string _heartToolbar = "heart_button.png";


        private bool _writeReviewVisibility;
        private bool _buttonWriteReviewVisibility;
        private string _myReviewContent;
        private int _valutation;
        /// <summary>
        /// Set by writeReview when the user already has a review; read by sendMyReview.
        /// </summary>
        public bool updateReview;
        public int myReviewId;
        private Reviews _reviews;
        private bool _nextPageEnabled;
        private bool _prevPageEnabled;

        private bool _audioVisibility;
        private string _audioIcon;

        /// <summary>
        /// Only the playAudio command changes this flag.
        /// </summary>
        private bool isInPlaying;

        private ApplicationModel _applicationModel;

        public int valutation
        {
            get { return _valutation; }
            set
            {
                _valutation = value;
                OnPropertyChanged("valutation");
            }
        }

        public string myReviewContent
        {
            get { return _myReviewContent; }
            set
            {
                _myReviewContent = value;
                OnPropertyChanged("myReviewContent");
            }
        }
      
        public bool buttonWriteReviewVisibility
        {
            get { return _buttonWriteReviewVisibility; }
            set
            {
                _buttonWriteReviewVisibility = value;
                OnPropertyChanged("buttonWriteReviewVisibility");
            }
        }

        public bool writeReviewVisibility
        {
            get { return _writeReviewVisibility; }
            set
            {
                _writeReviewVisibility = value;
                OnPropertyChanged("writeReviewVisibility");
            }
        }

        public ICommand writeReview { get; set; }
      
        public ICommand sendReview { get; set; }

        public Reviews reviews
        {
            get { return _reviews; }
            set
            {
                _reviews = value;
                OnPropertyChanged("reviews");
            }
        }
   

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

        public bool audioVisibility
        {
            get { return _audioVisibility; }
            set
            {
                _audioVisibility = value;
                OnPropertyChanged("audioVisibility");
            }
        }

        public string audioIcon
        {
            get { return _audioIcon; }
            set
            {
                _audioIcon = value;
                OnPropertyChanged("audioIcon");
            }
        }

        public ICommand playAudio { get; set; }


        public PoiOrEvent poi
        {
            get
            {
                return _poi;
            }
            set
            {
                _poi = value;
                OnPropertyChanged("poi");
            }
        }

        public bool selectedPois
        {
            get
            {
                // The getter ignores _selectedPois and counts the shared list; the setter only
                // raises the change notice.
                return (applicationModel.PoiOrEventSelected.Count) > 0;
            }
            set
            {
                _selectedPois = value;
                OnPropertyChanged("selectedPois");
            }
        }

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

        public ApplicationModel applicationModel {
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

        public ICommand updateCategories { get; set; }
        public ICommand swapCategoryFilter { get; set; }
        public ICommand addToSelected { get; set; }
        public ICommand removeFromSelected { get; set; }
        public ICommand updatePinOnMap { get; set; }

        public PoiEventViewModel(int id,CaltezaType type)
        {
            this.id = id;
            this.type = type;
         
            buttonWriteReviewVisibility = true;
            applicationModel = ((App)Application.Current).applicationModel;
            // Starts with the same heart icon the map shows.
            heartToolbar = ExploreViewModel.getIstance().heartToolbar;
            audioVisibility = false;
            isInPlaying = false;

            // Created once per instance; playAudio is created later by setAudio.
            setWriteReviewCommand();
            setSendReviewCommand();

          
        }

        public async System.Threading.Tasks.Task getReviews()
        {
            reviews = await CaltezaAPI.GetReviews(id, type);
            // A null result turns both page buttons off instead of throwing.
            if (reviews != null)
            {
                nextPageEnabled = reviews.next_page_url != null;
                prevPageEnabled = reviews.prev_page_url != null;
            }
            else {
                nextPageEnabled = false;
                prevPageEnabled = false;
            }
           
        }


        public void swapPoiSelected(PoiOrEvent p)
        {
            // Toggles: absent items are added with a full heart, present ones removed with an
            // empty heart.
            if (!applicationModel.PoiOrEventSelected.Contains(p))
            {
                applicationModel.addPoiToSelected(p);
                p.heart_image = "circle_heart_full.png";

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

                // The toolbar icon goes back to empty only when the last favourite is removed.
                if (applicationModel.PoiOrEventSelected.Count == 0)
                {
                    heartToolbar = "heart_button.png";
                    selectedPois = false;
                }
            }
            // The map's view model shows the same favourites.
            ExploreViewModel.getIstance().heartToolbar = heartToolbar;
            ExploreViewModel.getIstance().selectedPois = selectedPois;
            OnPropertyChanged("swapPoiSelected");
        }

        public void setAudio (PoiOrEvent p)
        {
            // Only the first content item's audio is used; no contents or no audio leaves the
            // button hidden and playAudio unset.
            if (p.Contents != null && p.Contents.Count > 0)
            {
                if (p.Contents[0].audio != null)
                {
                    audioVisibility = true;
                    audioIcon = "circle_audio_on.png";
                    setAudioButtonCommand(p.contents[0].audio.path);
                }
            }
        }

        private void setAudioButtonCommand(string path)
        {
            // The flag and icon flip before awaiting Play so the icon changes at once; on an
            // exception they revert and the message goes to the console.
            playAudio = new Command(async () => {
                // A tap while the audio plays stops it, so the next tap plays it again.
                if (isInPlaying == false)
                {
                    try
                    {
                        isInPlaying = true;
                        audioIcon = "circle_audio_off.png";

                        await MediaManager.CrossMediaManager.Current.Play(path);
                    }
                    catch (Exception ex)
                    {
                        isInPlaying = false;
                        audioIcon = "circle_audio_on.png";
                        System.Console.WriteLine(ex.Message);

                     }
            }
                else
                {
                    isInPlaying = false;
                    audioIcon = "circle_audio_on.png";
                    await MediaManager.CrossMediaManager.Current.Stop();
                }
          });
          
        }

        /// <summary>
        /// Shows the form; when a review by this user already exists, it fills it in and switches
        /// to update mode on that review.
        /// </summary>
        private void setWriteReviewCommand()
        {
          
            writeReview = new Command(async () => {
                // Unauthenticated users get nothing: the form stays hidden.
                if (applicationModel.authenticated == true)
                {
                    // A null result means no earlier review, so the form opens in its current mode
                    // with its current content.
                    var myReview = await CaltezaAPI.GetMyReview(id, type, applicationModel.auth.token);
                    if (myReview != null)
                    {
                        updateReview = true;
                        myReviewId = myReview.id;
                        myReviewContent = myReview.content;
                        valutation = myReview.feedback;
                    }
                    writeReviewVisibility = true;
                }
               
              
            });
        }

        private void setSendReviewCommand()
        {
            // Captured by the lambda; a type other than POI or EVENT sends "poi".
            string typeString = "poi";
            sendReview = new Command(async () => {
                if (type == CaltezaType.POI)
                {
                    typeString = "poi";
                }
                else if (type == CaltezaType.EVENT)
                {
                    typeString = "event";
                }

                // Unlike sendMyReview, this command always posts a new review and neither hides
                // the form nor reloads the list.
                await CaltezaAPI.SendNewReview(id, typeString, valutation, myReviewContent, applicationModel.auth.token);

            });
        }

        public async System.Threading.Tasks.Task sendMyReview()
        {
            // Maps EVENT to "event"; every other type is sent as "poi".
            string typeString = "poi";
            if (type == CaltezaType.POI)
            {
                typeString = "poi";
            }
            else if (type == CaltezaType.EVENT)
            {
                typeString = "event";
            }
            if (updateReview)
            {
                await CaltezaAPI.UpdateReview(myReviewId, valutation, myReviewContent, applicationModel.auth.token);
                writeReviewVisibility = false;
                buttonWriteReviewVisibility = true;
            }
            else
            {
                await CaltezaAPI.SendNewReview(id, typeString, valutation, myReviewContent, applicationModel.auth.token);
                buttonWriteReviewVisibility = true;
                writeReviewVisibility = false;
            }
            // Reloading shows the new or edited review and resets the page buttons.
            await getReviews();
        }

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


    }

}

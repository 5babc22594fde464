/*
 * Backs a language-picking page. It offers a fixed pair of cultures, hides whichever one matches
 * the current culture, and turns a tapped entry into a "DoYouConfirm" message carrying that
 * culture name. Each setter stores its value and raises a change notification so bound views
 * refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Runtime;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Resource;

using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [Preserve(AllMembers = true)]
    public class ChangeLanguagePageViewModel : NavigationPageViewModelBase
    {
        #region Fields

        /// <summary>
        /// Never read or changed.
        /// </summary>
        private bool _isFirstLoad = true;
        private bool _isBusy;
        private bool _listIsEmpty;
        /// <summary>
        /// Display names come from resources, while the culture names are what get compared against
        /// the current culture.
        /// </summary>
        private List<LanguageData> _languages = new List<LanguageData>
        {
            new LanguageData { Name = FieldsResource.Persian, CultureName = "fa-IR" },
            new LanguageData { Name = FieldsResource.English, CultureName = "en-US" }
        };
        private int _listHeight;        
        #endregion
        #region Constructors
        public ChangeLanguagePageViewModel(INavigation navigation) : base(navigation)
        {
            ItemTappedCommand = new Command(ItemTappedCommandHandler);
        }

        #endregion

        #region Event handlers

        private void ItemTappedCommandHandler(object obj)
        {
            // Only the culture name, for example "en-US", is sent, and the message subscriber
            // decides what follows. The tapped object must be a LanguageData.
            MessagingCenter.Send(this, "DoYouConfirm",
                ((LanguageData)obj).CultureName);
        }

        #endregion

        #region commands

        public ICommand ItemTappedCommand { get; }

        #endregion

        #region Public properties

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public bool ListIsEmpty
        {
            get => _listIsEmpty;
            set
            {
                _listIsEmpty = value;
                OnPropertyChanged();
            }
        }

        
        public List<LanguageData> Languages
        {
            // Filters on every read against the culture in effect at that moment. With "fa-IR"
            // current, only the English entry is returned.
            get => _languages.Where(l=>l.CultureName != new GlobalCulture().CurrentCulture.Name).ToList();
            set
            {
                _languages = value;                 
                // This is computed from the stored list rather than the filtered one.
                ListIsEmpty = _languages == null || !_languages.Any();
                OnPropertyChanged();
            }
        }
        public int ListHeight
        {
            get => _listHeight;
            set
            {
                _listHeight = value;
                OnPropertyChanged();
            }
        }

        
        #endregion
    }
}

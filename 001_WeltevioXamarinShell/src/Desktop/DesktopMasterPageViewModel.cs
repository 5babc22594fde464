/*
 * View model behind the desktop master page. Its constructor builds commands that push the login,
 * about, change-language and change-password pages onto the navigation stack it was given, plus a
 * sign-out command that only awaits Global.ClearCredential. PartyName, PersonalPhoto and
 * IsLoggedIn raise a property-changed notification on every set, so bound views refresh.
 * SetPhotoAsync fills PersonalPhoto from a REST call.
 */
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Shell.Authentication;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Desktop
{
    /// <summary>
    /// Keeps every member through the Android linker, since commands and properties are reached
    /// only through data binding.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class DesktopMasterPageViewModel : NavigationPageViewModelBase
    {
        private string _partyName;
        private byte[] _personalPhoto;
        private bool isLoggedIn = false;

        public ICommand LoginCommand { get; }
        public ICommand AboutCommand { get; }
        public ICommand ChangeLanguageCommand { get; }
        public ICommand ChangePasswordCommand { get; }
        public ICommand SignOutCommand { get; }

        public DesktopMasterPageViewModel(INavigation navigation) : base(navigation)
        {
            LoginCommand = new Command(async () => await PushAsync(new LoginPage()));
            AboutCommand = new Command(async () => await PushAsync(new AboutPage()));
            ChangeLanguageCommand = new Command(async () => await PushAsync(new ChangeLanguagePage()));
            // The change-password page is opened with false as its constructor argument.
            ChangePasswordCommand = new Command(async () => await PushAsync(new ChangePasswordPage(false)));
            // Signing out pushes no page.
            SignOutCommand = new Command(async () => await Global.ClearCredential());
        }

        public string PartyName
        {
            get
            {
                return _partyName;
            }
            set
            {
                _partyName = value;
                OnPropertyChanged(nameof(PartyName));
            }
        }

        public byte[] PersonalPhoto
        {
            get
            {
                return _personalPhoto;
            }

            set
            {
                _personalPhoto = value;
                OnPropertyChanged(nameof(PersonalPhoto));
            }
        }
        public bool IsLoggedIn
        {
            get
            {
                return isLoggedIn;
            }

            set
            {
                isLoggedIn = value;
                OnPropertyChanged(nameof(IsLoggedIn));
            }
        }

        /// <summary>
        /// Returns quietly when Rolls is null or lacks the role code checked below. PersonalPhoto
        /// is replaced only by a successful response that carries a photo, so any error keeps the
        /// previous photo.
        /// </summary>
        public async void SetPhotoAsync(int applicantId)
        {
            if (Global.LoginResponse.Rolls == null) return;

            if (Global.LoginResponse.Rolls.Contains("56383"))
            {
                var response = await CallRestService<CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data.Response.PhotoResponse>(nameof(CYRETIX.Weltevio.MiddleService.Contracts.ICmsMiddleService.GetPhotoByApplicantId), Global.LoginResponse.Person.ApplicantId.ToString());
                if (response != null && !response.IsError && response.Photo != null)
                {
                    PersonalPhoto = response.Photo;
                }
            }
        }
    }
}

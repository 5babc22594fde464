/*
 * Fills the side-menu view model, held by the master-detail base class, with the signed-in
 * person's name and photo, and clears them again along with the logged-in flags. Each setter
 * checks that MasterPageViewModel is a DesktopMasterPageViewModel and throws otherwise. These
 * methods therefore work only once that view model is in place.
 */
using System;
using Weltevio.Xamarin.Base.Common;

namespace Weltevio.Xamarin.Shell.Desktop
{
    public class DesktopManager : MasterDetailManagerBase, IDesktopManager
    {
        /// <summary>
        /// Does nothing unless sign-in succeeded.
        /// </summary>
        public void InitPersonInfo()
        {
            if (Global.IsLoginSuccessful)
            {
                // The display name joins the first and last name from the global login response
                // with one space.
                SetPartyName($"{Global.LoginResponse.Person.FirstName} {Global.LoginResponse.Person.LastName}");
                SetPhoto(Global.LoginResponse.Person.ApplicantId);
            }
        }

        private void SetPartyName(string partyName)
        {
            if (MasterPageViewModel is DesktopMasterPageViewModel sideMenuPageVM)
            {
                sideMenuPageVM.PartyName = partyName;
            }
            else
            {
                throw new Exception("DesktopDetailPageViewModel is not registered.");
            }
        }

        public void UnsetPartyName()
        {
            if (MasterPageViewModel is DesktopMasterPageViewModel sideMenuPageVM)
            {
                sideMenuPageVM.PartyName = string.Empty;
            }
            else
            {
                throw new Exception("DesktopDetailPageViewModel is not registered.");
            }
        }

        private void SetPhoto(int applicantId)
        {
            if (MasterPageViewModel is DesktopMasterPageViewModel sideMenuPageVM)
            {
                // The applicant id from the login response is passed on as is, and nothing is
                // awaited here.
                sideMenuPageVM.SetPhotoAsync(applicantId);
            }
            else
            {
                throw new Exception("DesktopDetailPageViewModel is not registered.");
            }
        }

        public void UnsetPhoto()
        {
            if (MasterPageViewModel is DesktopMasterPageViewModel sideMenuPageVM)
            {
                sideMenuPageVM.PersonalPhoto = null;
            }
            else
            {
                throw new Exception("DesktopDetailPageViewModel is not registered.");
            }
        }

        /// <summary>
        /// Clears the flag on both view models. The detail setter also starts a menu reload. Plain
        /// casts are used, so a view model of another type raises InvalidCastException rather than
        /// the message thrown by the other methods.
        /// </summary>
        public void UnsetIsLoggedIn()
        {
            ((DesktopMasterPageViewModel)MasterPageViewModel).IsLoggedIn = false;
            ((DesktopDetailPageViewModel)DetailPageViewModel).IsLoggedIn = false;
        }
    }
}

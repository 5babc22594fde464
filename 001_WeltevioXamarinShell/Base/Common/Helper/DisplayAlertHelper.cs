using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common.Helper
{
    /// <summary>
    /// Shows a popup message on the page in front.
    /// </summary>
    public static class DisplayAlertHelper
    {
        #region Enums

        /// <summary>
        /// The kind of message a popup shows.
        /// </summary>
        public enum PopupIcon
        {
            Alert,
            Error,
            Failure,
            Success,
            Wait,
            Warning
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the popup through the front page's DisplayAlert.
        /// </summary>
        /// <param name="icon">The kind of message; DisplayAlert draws no icon.</param>
        /// <param name="accept">The second button; null shows the cancel button alone.</param>
        /// <returns>True when the user chose the accept button.</returns>
        public static async Task<bool> DisplaySfPopupAlert(string title, string message, string cancel, PopupIcon icon = PopupIcon.Alert, string accept = null)
        {
            var mainPage = Application.Current.MainPage;
            var page = mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            if (accept == null)
            {
                await page.DisplayAlert(title, message, cancel);
                return false;
            }
            return await page.DisplayAlert(title, message, accept, cancel);
        }

        #endregion
    }
}

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Weltevio.Xamarin.Base.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common
{
    /// <summary>
    /// Base of the page view models: property change notification, navigation of the page that
    /// owns the view model, and the service calls.
    /// </summary>
    public abstract class NavigationPageViewModelBase : INotifyPropertyChanged
    {
        #region Constructors

        protected NavigationPageViewModelBase(INavigation navigation)
        {
            Navigation = navigation;
        }

        #endregion

        #region Properties

        public INavigation Navigation { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public Task PushAsync(Page page) => Navigation.PushAsync(page);

        /// <summary>
        /// Calls an operation with the signed-in user's credential; the parameters go as a JSON
        /// array of strings.
        /// </summary>
        public Task<TResp> CallRestService<TResp>(string operationName, params string[] parameters) =>
            HttpClientHelper.CallRest<string[], TResp>(operationName, parameters, DateFormatHandling.IsoDateFormat);

        /// <summary>
        /// Calls an operation with the signed-in user's credential; dates are written and read in
        /// the given format.
        /// </summary>
        public Task<TResp> CallRestService<TReq, TResp>(string operationName, TReq request, DateFormatHandling dateFormatHandling) =>
            HttpClientHelper.CallRest<TReq, TResp>(operationName, request, dateFormatHandling);

        /// <summary>
        /// Calls an operation that needs no signed-in user.
        /// </summary>
        public Task<TResp> CallRestService_WithoutAuthenticationHeader<TReq, TResp>(string operationName, TReq request) =>
            HttpClientHelper.CallRest_WithoutAuthenticationHeader<TReq, TResp>(operationName, request);

        /// <summary>
        /// True while the phone has internet access.
        /// </summary>
        public bool CheckConnectivity() => Connectivity.NetworkAccess == NetworkAccess.Internet;

        #endregion
    }
}

using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common
{
    /// <summary>
    /// Keeps the master/detail page and the view models of its side menu and detail pages, so
    /// that other parts of the app can reach them.
    /// </summary>
    public class MasterDetailManagerBase
    {
        #region Properties

        public MasterDetailPage MasterDetailPage { get; private set; }

        public NavigationPageViewModelBase MasterPageViewModel { get; private set; }

        public NavigationPageViewModelBase DetailPageViewModel { get; private set; }

        #endregion

        #region Methods

        public void SetMasterDetailPage(MasterDetailPage masterDetailPage) => MasterDetailPage = masterDetailPage;

        /// <param name="page">The side menu page that the view model serves.</param>
        public void SetMasterPage(NavigationPageViewModelBase viewModel, Page page) => MasterPageViewModel = viewModel;

        /// <param name="page">The detail page that the view model serves.</param>
        public void SetDetailPage(NavigationPageViewModelBase viewModel, Page page) => DetailPageViewModel = viewModel;

        public void CloseSideMenu() => MasterDetailPage.IsPresented = false;

        #endregion
    }
}

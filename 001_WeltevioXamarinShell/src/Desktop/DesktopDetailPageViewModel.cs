/*
 * Loads menu pages through MenuHelper, exposes them to the desktop detail page with busy and empty
 * flags, and passes menu taps back to MenuHelper. Setting IsLoggedIn triggers a reload. Each new
 * list is both raised as a property change and broadcast over MessagingCenter as "SetMenuItems".
 * Errors go to App Center: a failed load leads to DisconnectPage, and a failed tap sends
 * "UnknownError".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data;
using Microsoft.AppCenter.Crashes;
using Weltevio.Xamarin.Base.Common;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Desktop
{
    [Android.Runtime.Preserve(AllMembers = true)]
    internal class DesktopDetailPageViewModel : NavigationPageViewModelBase
    {
        public DesktopDetailPageViewModel(INavigation navigation) : base(navigation)
        {
            MenuItemTappedCommand = new Command(MenuItemTapped);
        }

        #region Fields

        private bool _isBusy;
        private bool _listIsEmpty;
        private List<MenuPage> _menuItems;
        private MenuItemDTO _selectedMenuItem;
        private bool _isFirstLoad = true;
        private bool isLoggedIn;

        #endregion

        #region Methods

        /// <summary>
        /// Async void, so callers cannot await it. IsBusy stays true until the update check and the
        /// menu fetch finish, or until the failure path has navigated away.
        /// </summary>
        public async void SetMenuItems()
        {
            IsBusy = true;

            try
            {
                await CheckForUpdate();
                MenuItems = await MenuHelper.GetMenuItems();

                if (MenuItems != null && MenuItems.Any())
                {
                    _isFirstLoad = false;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // The two-second pause comes before DisconnectPage is pushed, and IsBusy is only
                // cleared once that push returns.
                await Task.Delay(2000);
                await PushAsync(new DisconnectPage());
            }
            IsBusy = false;
        }

        #endregion

        #region Commands

        public ICommand MenuItemTappedCommand { get; }

        #endregion

        #region Propertise

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool ListIsEmpty
        {
            get => _listIsEmpty;
            set
            {
                _listIsEmpty = value;
                OnPropertyChanged(nameof(ListIsEmpty));
            }
        }

        #endregion

        #region Private Methods

        private async void MenuItemTapped(object obj)
        {
            if (!CheckConnectivity()) return;

            try
            {
                // A parameter that is not a MenuItemDTO reaches the handler as null.
                await MenuHelper.MenuItemTapHandler(this, obj as MenuItemDTO);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                MessagingCenter.Send(this, "UnknownError");
            }
        }

        #endregion

        public List<MenuPage> MenuItems
        {
            get => _menuItems;
            set
            {
                _menuItems = value;
                // ListIsEmpty is set before the broadcast and the property change, so a null list
                // and an empty list both count as empty for bound views and listeners.
                ListIsEmpty = _menuItems == null || !_menuItems.Any();
                MessagingCenter.Send(this, "SetMenuItems", MenuItems);
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        public MenuItemDTO SelectedMenuItem
        {
            get => _selectedMenuItem;
            set
            {
                // The incoming value is discarded, so any assignment, such as a pick in a bound
                // list, resets the selection to null and notifies the view.
                _selectedMenuItem = null;
                OnPropertyChanged(nameof(SelectedMenuItem));
            }
        }

        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set
            {
                // Only a real change of sign-in state marks the next load as a first load.
                // SetMenuItems runs on every assignment, even when the value is unchanged, so each
                // set starts a fresh menu fetch.
                if (isLoggedIn != value)
                {
                    _isFirstLoad = true;
                }

                isLoggedIn = value;
                SetMenuItems();
                OnPropertyChanged(nameof(IsLoggedIn));
            }
        }

        public async Task<bool> CheckForUpdate()
        {
            return false;
        }
    }
}

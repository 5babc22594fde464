using System;
using System.Windows.Input;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data;
using Microsoft.AppCenter.Crashes;
using Weltevio.Xamarin.Base.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Desktop
{
	public partial class ChildMenuDesktopPage : ContentPage
	{
	}

	[Android.Runtime.Preserve(AllMembers = true)]
	class ChildMenuDesktopPageViewModel : NavigationPageViewModelBase
	{
		public ICommand MenuItemTappedCommand { get; }

		public ChildMenuDesktopPageViewModel(INavigation navigation, MenuPage menuPage) : base(navigation)
		{
			MenuItemTappedCommand = new Command(MenuItemTapped);
			MenuPage = menuPage;
		}

		#region Properties

		private bool _isBusy;

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				OnPropertyChanged();
			}
		}

		private bool _listIsEmpty;

		public bool ListIsEmpty
		{
			get { return _listIsEmpty; }
			set
			{
				_listIsEmpty = value;
				OnPropertyChanged();
			}
		}

		#endregion

		/// <summary>
		/// simple method for handling tap event
		/// </summary>
		private async void MenuItemTapped(object obj)
		{
			// Without a connection the tap is dropped before opening anything.
			if (!CheckConnectivity()) return;

			// The method is async void, so an exception escaping here could not be caught by the
			// command; it is reported to App Center instead.
			try
			{
				// A tapped object that is not a MenuItemDTO arrives as null.
				await MenuHelper.MenuItemTapHandler(this, obj as MenuItemDTO);
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
			}
		}

		private MenuPage _menuPage;

		public MenuPage MenuPage
		{
			get { return _menuPage; }
			set
			{
				_menuPage = value;
				// ListIsEmpty is raised here only, so it tracks whether a menu page is assigned,
				// not how many items that page holds.
				ListIsEmpty = _menuPage == null;
				OnPropertyChanged();
			}
		}

	}
}

using System;
using System.Windows.Input;
using CYRETIX.Weltevio.OutService.Contracts.Portal.Common.Data;
using Microsoft.AppCenter.Crashes;
using Weltevio.Xamarin.Base.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Weltevio.Xamarin.Shell.Desktop
{
	public partial class ChildMenuDesktopPage : ContentPage
	{
		private ChildMenuDesktopPage ChildMenuDesktop;
		private Image BtnMenuItem1, BtnMenuItem2, BtnMenuItem3, BtnMenuItem4, BtnMenuItem5, BtnMenuItem6, BtnMenuItem7, BtnMenuItem8, BtnMenuItem9;
		private Label LblMenuItem1, LblMenuItem2, LblMenuItem3, LblMenuItem4, LblMenuItem5, LblMenuItem6, LblMenuItem7, LblMenuItem8, LblMenuItem9;
		private Label LblMenuItemAmount;

		/// <summary>
		/// Shows the children of a parent menu item as one page of tiles.
		/// </summary>
		public ChildMenuDesktopPage(MenuPage menuPage)
		{
			// The bindings created here resolve against the view model only once it is assigned as
			// BindingContext on the next line.
			InitializeComponent();
			BindingContext = new ChildMenuDesktopPageViewModel(Navigation, menuPage);
		}

		/// <summary>
		/// Builds the page in code: a 3-column, 6-row grid where each even row holds item images
		/// and the 70-high row below holds their titles, filled right to left (Item1 in column 2,
		/// Item3 in column 0). The grid stops 70 above the bottom so the footer band, separator and
		/// logo can sit there.
		/// </summary>
		private void InitializeComponent()
		{
			Title = " ";

			var outerLayout = new RelativeLayout { Padding = new Thickness(0) };

			var backgroundImage = new Image
			{
				Aspect = Aspect.AspectFill,
				Source = "Image_Background00.png",
				Opacity = 1
			};
			backgroundImage.BackgroundColor = (Color)GetStaticResource("PrimaryColor");
			outerLayout.Children.Add(backgroundImage,
				widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
				heightConstraint: Constraint.RelativeToParent(parent => parent.Height));

			var menuGrid = new Grid { BackgroundColor = Color.Transparent };
			menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			menuGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
			menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			menuGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
			menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			menuGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });

			BtnMenuItem1 = CreateMenuButton("MenuPage.Item1");
			LblMenuItem1 = CreateMenuLabel("MenuPage.Item1");
			menuGrid.Children.Add(BtnMenuItem1, 2, 0);
			menuGrid.Children.Add(LblMenuItem1, 2, 1);

			BtnMenuItem2 = CreateMenuButton("MenuPage.Item2");
			LblMenuItem2 = CreateMenuLabel("MenuPage.Item2");
			menuGrid.Children.Add(BtnMenuItem2, 1, 0);
			menuGrid.Children.Add(LblMenuItem2, 1, 1);

			BtnMenuItem3 = CreateMenuButton("MenuPage.Item3");
			LblMenuItem3 = CreateMenuLabel("MenuPage.Item3");
			menuGrid.Children.Add(BtnMenuItem3, 0, 0);
			menuGrid.Children.Add(LblMenuItem3, 0, 1);

			BtnMenuItem4 = CreateMenuButton("MenuPage.Item4");
			LblMenuItem4 = CreateMenuLabel("MenuPage.Item4");
			menuGrid.Children.Add(BtnMenuItem4, 2, 2);
			menuGrid.Children.Add(LblMenuItem4, 2, 3);

			BtnMenuItem5 = CreateMenuButton("MenuPage.Item5");
			LblMenuItem5 = CreateMenuLabel("MenuPage.Item5");
			menuGrid.Children.Add(BtnMenuItem5, 1, 2);
			menuGrid.Children.Add(LblMenuItem5, 1, 3);

			BtnMenuItem6 = CreateMenuButton("MenuPage.Item6");
			LblMenuItem6 = CreateMenuLabel("MenuPage.Item6");
			menuGrid.Children.Add(BtnMenuItem6, 0, 2);
			menuGrid.Children.Add(LblMenuItem6, 0, 3);

			BtnMenuItem7 = CreateMenuButton("MenuPage.Item7");
			LblMenuItem7 = CreateMenuLabel("MenuPage.Item7");
			menuGrid.Children.Add(BtnMenuItem7, 2, 4);
			menuGrid.Children.Add(LblMenuItem7, 2, 5);

			BtnMenuItem8 = CreateMenuButton("MenuPage.Item8");
			LblMenuItem8 = CreateMenuLabel("MenuPage.Item8");
			menuGrid.Children.Add(BtnMenuItem8, 1, 4);
			menuGrid.Children.Add(LblMenuItem8, 1, 5);

			BtnMenuItem9 = CreateMenuButton("MenuPage.Item9");
			LblMenuItem9 = CreateMenuLabel("MenuPage.Item9");
			menuGrid.Children.Add(BtnMenuItem9, 0, 4);
			menuGrid.Children.Add(LblMenuItem9, 0, 5);

			outerLayout.Children.Add(menuGrid,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height - 70));

			var busyBoxView = new BoxView();
			busyBoxView.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			busyBoxView.IsEnabled = false;
			busyBoxView.Style = (Style)GetStaticResource("WaitingBoxViewStyle");
			busyBoxView.BackgroundColor = Color.Transparent;
			outerLayout.Children.Add(busyBoxView,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			var busyIndicator = new ActivityIndicator { IsRunning = true, IsEnabled = true };
			busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			busyIndicator.Style = (Style)GetStaticResource("DefaultActivityIndicatorStyle");
			outerLayout.Children.Add(busyIndicator,
				Constraint.RelativeToParent(parent => parent.Width * 0.5 - 25),
				Constraint.RelativeToParent(parent => parent.Height * 0.5 - 25),
				Constraint.Constant(50),
				Constraint.Constant(50));

			var emptyListImage = new Image();
			emptyListImage.SetBinding(VisualElement.IsVisibleProperty, "ListIsEmpty");
			emptyListImage.Aspect = Aspect.AspectFill;
			emptyListImage.HorizontalOptions = LayoutOptions.Center;
			emptyListImage.VerticalOptions = LayoutOptions.Center;
			emptyListImage.Source = "Image_Cloud.png";
			outerLayout.Children.Add(emptyListImage,
				Constraint.RelativeToParent(parent => parent.Width * 0.5 - 75),
				Constraint.RelativeToParent(parent => parent.Height * 0.5 - 150),
				Constraint.Constant(150),
				Constraint.Constant(150));

			LblMenuItemAmount = new Label();
			LblMenuItemAmount.SetBinding(VisualElement.IsVisibleProperty, "ListIsEmpty");
			LblMenuItemAmount.Text = "موردی یافت نشد!";
			LblMenuItemAmount.Style = (Style)GetStaticResource("DefaultLabelStyle");
			LblMenuItemAmount.HorizontalOptions = LayoutOptions.Center;
			outerLayout.Children.Add(LblMenuItemAmount,
				Constraint.RelativeToParent(parent => parent.Width * 0.5 - 75),
				Constraint.RelativeToParent(parent => parent.Height * 0.45),
				Constraint.Constant(150),
				Constraint.Constant(50));

			var footerBoxView = new BoxView
			{
				Color = (Color)GetStaticResource("PrimaryDarkColor"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			outerLayout.Children.Add(footerBoxView,
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Height - 70),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.Constant(60));

			var separatorBoxView = new BoxView
			{
				Color = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			outerLayout.Children.Add(separatorBoxView,
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Height - 70),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.Constant(0.4));

			var logoImage = new Image
			{
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Source = "Image_Logo.png"
			};
			outerLayout.Children.Add(logoImage,
				Constraint.RelativeToParent(parent => parent.Width * 0.5 - 25),
				Constraint.RelativeToParent(parent => parent.Height - 65),
				Constraint.Constant(50),
				Constraint.Constant(50));

			Content = outerLayout;

			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			RegisterElement(nameScope, "ChildMenuDesktop", this);
			RegisterElement(nameScope, "BtnMenuItem1", BtnMenuItem1);
			RegisterElement(nameScope, "LblMenuItem1", LblMenuItem1);
			RegisterElement(nameScope, "BtnMenuItem2", BtnMenuItem2);
			RegisterElement(nameScope, "LblMenuItem2", LblMenuItem2);
			RegisterElement(nameScope, "BtnMenuItem3", BtnMenuItem3);
			RegisterElement(nameScope, "LblMenuItem3", LblMenuItem3);
			RegisterElement(nameScope, "BtnMenuItem4", BtnMenuItem4);
			RegisterElement(nameScope, "LblMenuItem4", LblMenuItem4);
			RegisterElement(nameScope, "BtnMenuItem5", BtnMenuItem5);
			RegisterElement(nameScope, "LblMenuItem5", LblMenuItem5);
			RegisterElement(nameScope, "BtnMenuItem6", BtnMenuItem6);
			RegisterElement(nameScope, "LblMenuItem6", LblMenuItem6);
			RegisterElement(nameScope, "BtnMenuItem7", BtnMenuItem7);
			RegisterElement(nameScope, "LblMenuItem7", LblMenuItem7);
			RegisterElement(nameScope, "BtnMenuItem8", BtnMenuItem8);
			RegisterElement(nameScope, "LblMenuItem8", LblMenuItem8);
			RegisterElement(nameScope, "BtnMenuItem9", BtnMenuItem9);
			RegisterElement(nameScope, "LblMenuItem9", LblMenuItem9);
			RegisterElement(nameScope, "LblMenuItemAmount", LblMenuItemAmount);
			ChildMenuDesktop = this;
		}

		/// <summary>
		/// The tap command binds to the view model's MenuItemTappedCommand, and its parameter binds
		/// to the item object itself, so "MenuPage.Item4" passes whatever MenuPage.Item4 holds.
		/// </summary>
		private static Image CreateMenuButton(string itemPath)
		{
			var button = new Image();
			button.SetBinding(Image.SourceProperty, itemPath + ".ImageName");
			button.Margin = new Thickness(15, 15, 15, 0);
			button.Aspect = Aspect.AspectFit;
			button.VerticalOptions = LayoutOptions.EndAndExpand;

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "MenuItemTappedCommand");
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, itemPath);
			button.GestureRecognizers.Add(tapGestureRecognizer);
			return button;
		}

		private static Label CreateMenuLabel(string itemPath)
		{
			var label = new Label();
			label.SetBinding(Label.TextProperty, itemPath + ".Title");
			label.Style = (Style)GetStaticResource("DesktopLabelStyle");
			return label;
		}

		/// <summary>
		/// The ResourceDictionary indexer throws for a missing key rather than returning null, so
		/// each style and colour key used must exist.
		/// </summary>
		private static object GetStaticResource(string key)
		{
			return Application.Current.Resources[key];
		}

		private static void RegisterElement(INameScope nameScope, string name, Element element)
		{
			nameScope.RegisterName(name, element);
			// An existing StyleId is kept, and only an unset one takes the registered name.
			if (element.StyleId == null)
			{
				element.StyleId = name;
			}
		}
	}

	/// <summary>
	/// Keeps all members through linking so that bindings found by reflection still work.
	/// </summary>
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
			// When the connectivity check fails, the tap is dropped without running the handler.
			if (!CheckConnectivity()) return;

			try
			{
				// A parameter that is not a MenuItemDTO reaches the handler as null, and any
				// exception is reported instead of escaping this async void method.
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
				// A null MenuPage sets ListIsEmpty, which shows the cloud image and the empty-list
				// label.
				ListIsEmpty = _menuPage == null;
				OnPropertyChanged();
			}
		}

	}
}

using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;
using ZXing;

#pragma warning disable CA1416 // Convalida la compatibilità della piattaforma
#pragma warning disable CA1416 // Convalida la compatibilità della piattaforma

namespace CalteZa.Views
{
    public partial class ExplorePage : BasePage
    {
		// liste per pins

		List<Poi> pois;
		List<EventOccurrence> events;

		// Mappa
		ClusteredMap map;
		MapBounds mapBounds;
		Xamarin.Forms.Layout<View> absLayout;

		// overlays
		StackLayout focusPoiOverlay;
		
		// Poi selezionato
		Poi poiSelected=null;
		Event eventSelected=null;

		// label del focusPoi
		Label focusPoiLabel;
		CachedImage focusPoiImage;

		// bottone di seleziona
		Button selectButton;

		// variabili dei movimenti sulla mappa
		bool cameraMovingByGesture;

		// overlay di valutazione
		View valutationViewOverlay;
		Grid centralGridOverlay;
		ValutationGrid valutationGrid;

		// models

		ExploreViewModel viewModel;

		ImageButton addIcon;
		protected StackLayout secondaryToolsLayout;
		Label iconType;
		Forms9Patch.Label f9pLabel;

		public ExplorePage(CaltezaType type=CaltezaType.EVENT, int id = 0)
        {
			Title = AppResources.EXPLORE;
			viewModel = ExploreViewModel.getIstance();
			BindingContext = viewModel;
			// mappa

			map = new ClusteredMap
			{
				MapType = MapType.Street
			};
			map.ClusterClicked += MapOnClusterClicked;

			map.SelectedPinChanged += MapOnPinSelected;

			map.CameraMoveStarted += MapOnCameraMoveStarted;

			map.CameraIdled += MapOnCameraIdled;


			// fissiamo dei valori di default per iniziare
			map.ClusterOptions.SetMinimumClusterSize(4);
			// Starting region so the map shows an area before the first load; loadPinMap later
			// queries whatever region is visible.
			map.MoveToRegion(MapSpan.FromCenterAndRadius(
				new Position(39.284444, 16.383965), Distance.FromKilometers(20)), false);

			// The view model keeps this map instance so other pages can work on the same map.
			viewModel.setMap(map);

			// display della posizione corrente dell'utente
			map.MyLocationEnabled = true;
			// This handler is already attached above, so a cluster tap raises MapOnClusterClicked
			// twice.
			map.ClusterClicked += MapOnClusterClicked;

			absLayout = new AbsoluteLayout(); 
			// mappa
			AbsoluteLayout.SetLayoutBounds(map, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(map, AbsoluteLayoutFlags.All);

			absLayout.Children.Add(map);

			SetFocusPoiOverlay();
			focusPoiOverlay.IsVisible = false;

			SetBottomOverlay();


			ToolbarItem selectedToolbarItem = new ToolbarItem();
			selectedToolbarItem.SetBinding(ToolbarItem.IconImageSourceProperty, "heartToolbar");
			selectedToolbarItem.Clicked += SelectedToolbarItem_Clicked;
			this.ToolbarItems.Add(selectedToolbarItem);


			
			var toolbarMenuItem = new ToolbarItem
			{
				IconImageSource = ImageSource.FromFile("tools_menu.png"),
				Text = "menù",
				Order = ToolbarItemOrder.Primary,
				Priority = 0
			};
			toolbarMenuItem.Clicked += ToolbarMenu_Clicked;

			secondaryToolsLayout = new StackLayout
			{
				WidthRequest = App.ScreenWidth,
				Padding = 10,
				IsVisible = false,
				BackgroundColor = Color.Transparent
			};

			var creditsButton = new Button
			{
				Text = "Credits",
				TextColor = (Color)Application.Current.Resources["Primary"],
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.End,
				CornerRadius = 1,

			};
			creditsButton.Clicked += Credits_Clicked;
			secondaryToolsLayout.Children.Add(creditsButton);

			absLayout.Children.Add(secondaryToolsLayout);

			ToolbarItems.Add(toolbarMenuItem);


			// mainLayout and setPageContent come from BasePage; the map layout is handed over only
			// after every overlay has been added to it.
			mainLayout = absLayout;
			setPageContent("loading");

			//Apro la pagine di dettaglio 
			if (id != 0)
			{
				// Runs without being awaited, so the details page is pushed while the constructor
				// returns and the explore page is still building.
				openDetailsPage(id, type);
			}
		}

		private async void openDetailsPage(int id, CaltezaType type) {
			await Navigation.PushAsync(new PoiEventPage(id: id	, type: type));
		}

		private async void Credits_Clicked(object sender, EventArgs e) {
			await Navigation.PushModalAsync(new CreditsPage());
			// The tools menu is hidden only once the modal push has completed.
			secondaryToolsLayout.IsVisible = false;
		}


		private void ToolbarMenu_Clicked(object sender, EventArgs e) {
			secondaryToolsLayout.IsVisible = !secondaryToolsLayout.IsVisible;
		}
		private async void SelectedToolbarItem_Clicked(object sender, EventArgs e)
		{
			if (!viewModel.selectedPois) { 
				await DisplayAlert("","Non hai ancora selezionato nessun punto di interesse", "OK");
			}
			else await Navigation.PushAsync(new SelectedPoiPage());
		}


		// mostra alcune informazioni del punto di interesse selezioato
		private void ShowFocusPoiOverlay()
		{

			if (viewModel.poiClicked == null) { return; }


			// testo del nome del POI
			if (viewModel.poiClicked.name != null && !viewModel.poiClicked.name.Equals(""))
			{
				f9pLabel.Text = viewModel.poiClicked.name;
			}
			else
			{
				f9pLabel.Text = "NO INFORMATION";
			}

			iconType.Text = viewModel.poiClicked.iconType;

			// immagine del punto di interesse
			if (viewModel.poiClicked.Icon != null && !viewModel.poiClicked.Icon.path.Equals(""))
			{
				focusPoiImage.Source = viewModel.poiClicked.Icon.path;
			}
			else focusPoiImage.Source = "mpin.png";

			focusPoiOverlay.IsVisible = true;
		}


		private void HideFocusPoiOverlay()
		{
			focusPoiOverlay.IsVisible = false;
		}

		// riquadro in basso con nome, icona, stelle, cuore e dettagli del punto selezionato
		private void SetFocusPoiOverlay()
		{
			focusPoiImage = new CachedImage
			{
				LoadingPlaceholder = "loading.gif",
				Aspect = Aspect.AspectFill,
				HeightRequest = App.ScreenWidth / 5,
				WidthRequest = App.ScreenWidth / 5
			};

			f9pLabel = new Forms9Patch.Label
			{
				TextColor = (Color)Application.Current.Resources["Primary"],
				FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
				MaxLines = 2,
				AutoFit = Forms9Patch.AutoFit.Width,
				FontSize = 16
			};

			iconType = Helper.LayoutHelper.labelIcon("", 25, "AppBlue", "CaltezaFont");

			// The stars follow the clicked item's rating, the heart its place among the favourites.
			valutationGrid = new ValutationGrid { HeightRequest = 20 };
			valutationGrid.SetBinding(ValutationGrid.ValutationProperty, "clickedStar");
			valutationViewOverlay = valutationGrid;

			addIcon = new ImageButton { BackgroundColor = Color.Transparent, WidthRequest = 40, HeightRequest = 40 };
			addIcon.SetBinding(ImageButton.SourceProperty, "SelectedImage");
			addIcon.SetBinding(ImageButton.CommandProperty, "addToSelected");

			selectButton = new Button
			{
				Text = "DETTAGLI",
				TextColor = Color.White,
				BackgroundColor = (Color)Application.Current.Resources["AppBlue"],
				CornerRadius = 11
			};
			selectButton.Clicked += DetailsButton_Clicked;

			centralGridOverlay = new Grid { ColumnSpacing = 10 };
			centralGridOverlay.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			centralGridOverlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			centralGridOverlay.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			centralGridOverlay.Children.Add(focusPoiImage, 0, 0);
			centralGridOverlay.Children.Add(new StackLayout { Children = { f9pLabel, valutationViewOverlay, iconType } }, 1, 0);
			centralGridOverlay.Children.Add(addIcon, 2, 0);

			focusPoiOverlay = new StackLayout
			{
				Padding = 10,
				BackgroundColor = Color.White
			};
			focusPoiOverlay.Children.Add(centralGridOverlay);
			focusPoiOverlay.Children.Add(selectButton);

			// Above the bottom buttons, across the whole width.
			AbsoluteLayout.SetLayoutBounds(focusPoiOverlay, new Rectangle(0, 0.88, 1, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(focusPoiOverlay, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
			absLayout.Children.Add(focusPoiOverlay);
		}

		// pulsanti in basso: lista e filtri
		private void SetBottomOverlay()
		{
			Button listButton = new Button
			{
				Text = "LISTA",
				TextColor = Color.White,
				BackgroundColor = (Color)Application.Current.Resources["AppBlue"],
				CornerRadius = 11,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			listButton.Clicked += ListButton_Clicked;

			Button filterButton = new Button
			{
				Text = "FILTRI",
				TextColor = Color.White,
				BackgroundColor = (Color)Application.Current.Resources["AppOrange"],
				CornerRadius = 11,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			filterButton.Clicked += FilterButton_Clicked;

			StackLayout bottomOverlay = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = 10,
				Children = { listButton, filterButton }
			};

			AbsoluteLayout.SetLayoutBounds(bottomOverlay, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(bottomOverlay, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
			absLayout.Children.Add(bottomOverlay);
		}


		protected override async void OnAppearing()
		{
			boxLoading.IsVisible = true;
			// The loading box stays visible for the whole request; OnAppearing runs on each return
			// to the page, so pins are reloaded every time.
			if (map != null) await loadPinMap();
			boxLoading.IsVisible = false;
		}


		private async Task loadPinMap()
		{


			PoiEvent mapRequestResult;
			// With no region yet, a fixed bounding box is queried so the first load is not empty.
			if (map.Region == null)
			{
				string stringFilter = viewModel.getFilterString();
				// i parametri sono di default per pescare nel porto, che a differenza della zona asp non dovrebbe essere vuoto
				mapRequestResult = await CaltezaAPI.GetPoiEvent(39.749305725097656, 16.919557571411133, 38.827789306640625, 15.414327621459961, stringFilter);
			}
			else
			{
				mapBounds = new MapBounds(map.Region);
				string stringFilter = viewModel.getFilterString();

				if (viewModel.searchAroundMe ) {
					// ricerca in base a dove si trova il posto selezionato
					mapRequestResult = await CaltezaAPI.GetPoiEvent(viewModel.placePosition.Latitude , viewModel.placePosition.Longitude, stringFilter);
					// Around-me search is a one-shot request: the flag is cleared so the next
					// camera idle goes back to querying the visible bounds.
					viewModel.searchAroundMe = false;
				}
				else
                {
					mapRequestResult = await CaltezaAPI.GetPoiEvent(mapBounds, stringFilter);
				}
				
			}

			// pulisco la lista globale dei punti presenti in mappa, che userò per tenere traccia tra le chiamate degli id

			viewModel.PoiOrEventOnMap.Clear();
			viewModel.filteredPoiOrEvents.Clear();




			pois = mapRequestResult.pois;
			events = mapRequestResult.events;

			// Pins are cleared here and again on a gesture move, so a load that is not
			// gesture-triggered still never stacks duplicate pins.
			map.Pins.Clear();


			//creo i pin con i poi

			foreach (var poi in this.pois)
			{
					// The heart image mirrors whether the item is already among the saved
					// favourites, so a reload keeps each pin's favourite state.
					if (viewModel.applicationModel.PoiOrEventSelected.Contains(poi)) {
						poi.heart_image = "circle_heart_full.png";
					}
					else poi.heart_image = "circle_heart_empty.png";

					Pin pin = new Pin
					{
						Position = new Position(poi.geoposition.latitude, poi.geoposition.longitude),
						Label = string.Empty,
						BindingContext = poi
					};


					// On iOS the marker is drawn from a 55x55 view with a font icon; elsewhere a
					// default marker tinted with the Primary colour is used.
					if (Device.OS == TargetPlatform.iOS)
					{
						pin.Icon = BitmapDescriptorFactory.FromView(new ContentView
						{
							WidthRequest = 55,
							HeightRequest = 55,
							BackgroundColor = Color.Blue,
							Content = Helper.LayoutHelper.labelIcon(poi.type.icon_map, 55, "AppBlue", "CaltezaFont")
						});
					}
					else
						pin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["Primary"]);

					map.Pins.Add(pin);

					viewModel.PoiOrEventOnMap.Add(poi);
				viewModel.filteredPoiOrEvents.Add(poi);
			}


			// Events follow the same steps as pois but use the orange colour and the nested event
			// type's icon.
			foreach (var @event in this.events)
			{
				if (viewModel.applicationModel.PoiOrEventSelected.Contains(@event)) { 
					@event.heart_image = "circle_heart_full.png";
				}
				else @event.heart_image = "circle_heart_empty.png";

				Pin pin = new Pin
				{
					Position = new Position(@event.geoposition.latitude, @event.geoposition.longitude),
					Label = string.Empty,
					BindingContext = @event
				};

				if (Device.OS == TargetPlatform.iOS)
				{
					pin.Icon = BitmapDescriptorFactory.FromView(new ContentView
					{
						WidthRequest = 55,
						HeightRequest = 55,
						BackgroundColor = Color.Blue,
						Content = Helper.LayoutHelper.labelIcon(@event.@event.type.icon_map, 55, "AppOrange", "CaltezaFont")
					});
				}
				else
					pin.Icon = BitmapDescriptorFactory.DefaultMarker((Color)Application.Current.Resources["AppOrange"]);

				map.Pins.Add(pin);

				viewModel.PoiOrEventOnMap.Add(@event);
				viewModel.filteredPoiOrEvents.Add(@event);
			}

			

			
			// Clustering runs once after all pins are added, not once per pin.
			map.Cluster();

			

		}

		/// <summary>
		/// Returns the bounds that encompass the given list of pins.
		/// </summary>
		/// <param name="pins">All the pins that the bounds will encompass.</param>
		/// <returns>The geographical bounds encompassing the given pins.</returns>
		Bounds getClusterBound(IEnumerable<Pin> pins)
		{
			// Each pin may lower the smallest and raise the largest value in the same pass.
			double minLatitude = double.MaxValue;
			double maxLatitude = double.MinValue;
			double minLongitude = double.MaxValue;
			double maxLongitude = double.MinValue;
			foreach (var pin in pins)
			{
				if (pin.Position.Latitude < minLatitude) minLatitude = pin.Position.Latitude;
				if (pin.Position.Latitude > maxLatitude) maxLatitude = pin.Position.Latitude;

				if (pin.Position.Longitude < minLongitude) minLongitude = pin.Position.Longitude;
				if (pin.Position.Longitude > maxLongitude) maxLongitude = pin.Position.Longitude;
			}

			// The first position carries the smallest latitude and longitude, the second the
			// largest.
			return new Bounds(new Position(minLatitude, minLongitude), new Position(maxLatitude, maxLongitude));
		}


		/// <summary>
		/// Returns a list of the geographical positions of given pins.
		/// </summary>
		/// <param name="pins">A collection of pins to place inside a list and return.</param>
		/// <returns>The positions of the given pins.</returns>
		IEnumerable<Position> GetPositions(IEnumerable<Pin> pins)
		{
			IList<Position> positions = new List<Position>();
			foreach (var pin in pins)
			{
				positions.Add(pin.Position);
			}
			return positions;
		}


		/// <summary>
		/// The cast needs e.Pins to really be a List&lt;Pin&gt;; any other collection type throws
		/// InvalidCastException.
		/// </summary>
		private void MapOnClusterClicked(object sender, ClusterClickedEventArgs e)
		{
			// prenderà la mappa e zoommerà per far vedere gli elementi presenti nel cluster

			MapCenterAndRadiusCalculator.setMapDistance((List<Pin>)e.Pins, map,1);
		}



		// serve per evitare che la mappa si ricarichi se all'utente si presenta un pin dopo aver spostato la mappa un pò
		// in poche parole la mappa si ricarica quando i movimenti dell'utente avvengono per gesture tramite 
		private void MapOnCameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
		{
			// Only moves the user makes by hand start a reload; moves made by code, such as a
			// cluster zoom, keep the current pins.
			if (e.IsGesture)
			{
				map.Pins.Clear();
				HideFocusPoiOverlay();
				cameraMovingByGesture = true;
			}
		}




		private async void MapOnCameraIdled(object sender, CameraIdledEventArgs e)
		{
			// The flag is reset after the reload finishes, so an idle that arrives in between can
			// start a second load.
			if (cameraMovingByGesture) await loadPinMap();
			cameraMovingByGesture = false;
		}

		private void MapOnPinSelected(object sender, SelectedPinChangedEventArgs e)
		{



			if (e.SelectedPin != null)
			{
				focusPoiOverlay.IsVisible = false;
				poiSelected = null;
				eventSelected = null;
				// The cast assumes every pin's BindingContext is a PoiOrEvent, which holds for
				// pins made in loadPinMap.
				viewModel.setClickedPoi((PoiOrEvent)e.SelectedPin.BindingContext);
				ShowFocusPoiOverlay();
				focusPoiOverlay.IsVisible = true;
			}
			else HideFocusPoiOverlay();
		}



		private void DetailsButton_Clicked(object s, EventArgs e) {
			// The page opened is chosen by viewModel.type and the clicked item's id.
			Navigation.PushAsync(new PoiEventPage(id : viewModel.poiClicked.id, type: viewModel.type),true);
		}

		private void ListButton_Clicked(object s, EventArgs e)
		{
			Navigation.PushAsync(new ExploreListPage());
		}


		private void FilterButton_Clicked(object s, EventArgs e)
		{
			Navigation.PushAsync(new FilterPage());
		}
	}
}

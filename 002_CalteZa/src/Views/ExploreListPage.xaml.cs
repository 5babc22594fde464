/*
 * Shows a searchable, sortable list of points of interest and events that comes from the shared
 * ExploreViewModel singleton. Every control forwards its action to the view model: search text,
 * the two sort buttons and the favourites toolbar item. The list itself only follows the bound
 * filteredPoiOrEvents. A tapped row opens PoiEventPage with the item's id and a type chosen from
 * the item's runtime type. Favourites are refreshed each time the page appears.
 */
using System;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.ViewModel;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class ExploreListPage : BasePage
    {
        private PoiEventDataTemplate poiEventDataTemplate;
        private Entry listEntry;

        /// <summary>
        /// The view model is the same singleton instance used by EventsInPoiPage, so search text,
        /// ordering and favourites carry over between pages.
        /// </summary>
        public ExploreListPage()
        {
            //Model View
            viewModel = ExploreViewModel.getIstance();

            //Binding del model view al contesto della pagina
            BindingContext = viewModel;
            //Titolo della pagina
            Title = AppResources.EXPLORE;

            // One 50-unit row; the star columns split the width 0.7, 0.15 and 0.15. On a 400-unit
            // width that is 280 for the search entry and 60 for each sort button.
            Grid gridStack = new Grid();
            gridStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            gridStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            gridStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            gridStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });

            listEntry = new Entry
            {
                Placeholder = "Cerca per nome",
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                PlaceholderColor = Color.Black,
                TextColor = Color.Black,
            };
            // Entry.Text binds two-way by default, so textPoiSearch follows the typed text, and
            // each change also calls poiTextChanged on the view model.
            listEntry.TextChanged += ListEntry_TextChanged;
            listEntry.SetBinding(Entry.TextProperty, "textPoiSearch");
            listEntry.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
            gridStack.Children.Add(listEntry, 0, 0);


            // The text is an icon-font glyph drawn with the FontAwesomeSolid font. The AppBlue
            // resource must exist and be a Color, otherwise the lookup or the cast throws.
            Button OrderAZ = new Button
            {
                Text = "\uF15D",
                BackgroundColor = Color.Transparent,
                TextColor = ((Color)Application.Current.Resources["AppBlue"]),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = Helper.Helper.FindResource("FontAwesomeSolid"),
                FontSize = 20,
            };
            OrderAZ.Clicked += OrderAZ_Clicked;

            Button OrderStar = new Button
            {
                Text = "\uF005",
                BackgroundColor = Color.Transparent,
                TextColor = ((Color)Application.Current.Resources["AppBlue"]),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = Helper.Helper.FindResource("FontAwesomeSolid"),
                FontSize = 20,
            };
            OrderStar.Clicked += OrderStar_Clicked;

            // The sort buttons sit in columns 1 and 2 of the single row, to the right of the
            // search entry.
            gridStack.Children.Add(OrderAZ, 1, 0);
            gridStack.Children.Add(OrderStar, 2, 0);

            //Costruzione UI della pagina

            ListView pagerListView = new ListView();
            poiEventDataTemplate = new PoiEventDataTemplate(this);
            pagerListView.ItemTemplate = poiEventDataTemplate.getPoiEventDataTemplate(true);
            // Row height is 15% of the screen height, truncated, plus 30: on an 800-unit screen
            // that is 120 + 30 = 150.
            pagerListView.RowHeight = ((int)(App.ScreenHeight * 0.15)) + 30;
            pagerListView.SeparatorColor = Color.White;

            // The list follows whatever the view model exposes as filteredPoiOrEvents, so
            // searching and sorting change the rows only through that property.
            pagerListView.SetBinding(ListView.ItemsSourceProperty, "filteredPoiOrEvents");
            pagerListView.ItemTapped += ListView_ItemTapped;

            StackLayout listLayout = new StackLayout();
            listLayout.Children.Add(gridStack);
            listLayout.Children.Add(pagerListView);



            ToolbarItem selectedPoiButton = new ToolbarItem();
            // The toolbar icon is bound, so the view model's heartToolbar value decides which
            // image shows.
            selectedPoiButton.SetBinding(ToolbarItem.IconImageSourceProperty, "heartToolbar");
            selectedPoiButton.Clicked += SelectedToolbarItem_Clicked;
            ToolbarItems.Add(selectedPoiButton);
            mainLayout = listLayout;
            setPageContent("loading");

        }

      

        private void OrderAZ_Clicked(object sender, EventArgs e)
        {
            ((ExploreViewModel)viewModel).orderListByAlphabet(true);  //ordina la lista di poi in ordine alfabetico
        }

        private void OrderStar_Clicked(object sender, EventArgs e)
        {
            ((ExploreViewModel)viewModel).orderListByRating(false);
        }

        private void ListEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((ExploreViewModel)viewModel).poiTextChanged();
        }

        /// <summary>
        /// Runs every time the page becomes visible, including after returning from a pushed detail
        /// or selection page, so favourite changes made there show up here.
        /// </summary>
        protected override void OnAppearing()
        {
            ((ExploreViewModel)viewModel).updateFavourite();
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This is an exact type comparison: any item whose type is not exactly Poi goes to the
            // else branch and is cast to EventOccurrence.
            if (e.Item.GetType() == typeof(Poi)) //altrimenti controlla se l'oggetto selzionato Poi o Event. I due caso si mandano diverse pagine in avanti
            {
                Poi selectedPoi = (Poi)e.Item; //passando poi lascia passare tutti i valori dell'oggetto Poi alla pagina di dettagli
                await Navigation.PushAsync(new PoiEventPage(selectedPoi.id, CaltezaType.POI));
            }
            else
            {
                EventOccurrence selectedEvent = (EventOccurrence)e.Item;
                await Navigation.PushAsync(new PoiEventPage(selectedEvent.id, CaltezaType.EVENT));
            }
        }

        /// <summary>
        /// With no selected points of interest, an alert is shown and nothing is pushed; otherwise
        /// SelectedPoiPage opens.
        /// </summary>
        private async void SelectedToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (!((ExploreViewModel)viewModel).selectedPois)
            {
                await DisplayAlert("", "Non hai ancora selezionato nessun punto di interesse", "OK");

            }
            else
            {
                await Navigation.PushAsync(new SelectedPoiPage());
            }
        }
    }
}

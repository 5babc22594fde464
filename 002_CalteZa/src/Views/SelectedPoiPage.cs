/*
 * Shows the POIs and events in the explore view model's current selection as a list, and lets the
 * user open one or start planning from them. Tapping a row pushes a detail page for that item's id
 * and type. The two buttons are enabled through the selectedPois binding, and both push
 * StartCreationPage: true starts an itinerary and false starts a tour plan.
 */
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.ViewModel;
using System;
using Xamarin.Forms;
using CalteZa.Views;

namespace CalteZa.Views
{
    public class SelectedPoiPage: BasePage
    {
        private PoiEventDataTemplate poiEventDataTemplate;
        public SelectedPoiPage()
        {

            Title= "SELEZIONATI";

            // The view model comes from ExploreViewModel.getIstance rather than being built here.
            // It is also the binding context that the list and both buttons resolve their property
            // paths against.
            viewModel = ExploreViewModel.getIstance();
            BindingContext = viewModel;

            ListView listView = new ListView();
            poiEventDataTemplate = new PoiEventDataTemplate(this);
            listView.ItemTemplate = poiEventDataTemplate.getPoiEventDataTemplate(true);
            // Each row takes a fifth of the screen height, so a screen 1000 units high gives rows
            // 200 units high.
            listView.RowHeight = App.ScreenHeight / 5;
            listView.SeparatorColor = Color.White;
            ((ExploreViewModel)viewModel).updateFavourite();
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "applicationModel.PoiOrEventSelected");
            listView.ItemTapped += ListView_ItemTapped;

            StackLayout stackLayout = new StackLayout();

            stackLayout.Children.Add(listView);

            Button buttonItinerario = new Button
            {
                Text = AppResources.CREATE_ITINERARY,
                Margin =new Thickness(20,10,20,10)
            };
            buttonItinerario.SetBinding(IsEnabledProperty, "selectedPois");
            buttonItinerario.Clicked += goTocreateItinerary;
            stackLayout.Children.Add(buttonItinerario);

            Button buttonTourplan = new Button
            {
                Text = AppResources.CREATE_TOURPLAN,
                Margin = new Thickness(20, 10, 20, 10)
            };
            buttonTourplan.SetBinding(IsEnabledProperty, "selectedPois");
            buttonTourplan.Clicked += goTocreateTourplan;
            stackLayout.Children.Add(buttonTourplan);

            mainLayout = stackLayout;
            setPageContent("loading");
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The check compares exact runtime types. Any item that is not exactly a Poi falls to
            // the else branch and is cast to Event, and that cast throws if the item is neither.
            if (e.Item.GetType() == typeof(Poi)) {
                Poi poi = (Poi)e.Item;
                Navigation.PushAsync(new PoiEventPage(poi.id, CaltezaType.POI));
            }
            else {
                Event event_p = (Event)e.Item;

                // Events, like POIs, are pushed onto the current stack.
                Navigation.PushAsync(new PoiEventPage(event_p.id, CaltezaType.EVENT));
            }
        }

        private void goTocreateItinerary(object sender, EventArgs args)
        { 
            Navigation.PushAsync(new StartCreationPage(true));
        }

        
        private void goTocreateTourplan(object sender, EventArgs args)
        {
            Navigation.PushAsync(new StartCreationPage(false));
        }
    }

}

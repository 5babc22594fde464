/*
 * Lists the events that belong to a point of interest and opens a detail page for a tapped event.
 * The events are loaded into the shared ExploreViewModel singleton. The list binds to that view
 * model's eventsInPoi, so this page and the other pages that use the same instance see the same
 * state.
 */
using System.Collections.Generic;
using CalteZa.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalteZa.Models;
using CalteZa.Helper;
using System;

namespace CalteZa.Views
{
    public class EventsInPoiPage : BasePage
    {
        private PoiEventDataTemplate dataTemplate;

        public EventsInPoiPage(List<EventOccurrence> events)
        {
            Title = "EVENTS";

            //Model View
            viewModel = ExploreViewModel.getIstance();
            ((ExploreViewModel)viewModel).AddListEventInPoi(events);

            //Binding del model view al contesto della pagina
            BindingContext = viewModel;

            //Costruzione UI senza XAML
            ListView eventsInPoiView = new ListView();
            dataTemplate = new PoiEventDataTemplate(this);
            eventsInPoiView.ItemTemplate = dataTemplate.getPoiEventDataTemplate(true);
            // Row height is a fifth of the screen height: on an 800-unit screen each row is 160
            // units tall.
            eventsInPoiView.RowHeight = App.ScreenHeight / 5;
            eventsInPoiView.SeparatorColor = Color.White;
            eventsInPoiView.SetBinding(ListView.ItemsSourceProperty, "eventsInPoi");
            eventsInPoiView.ItemTapped += ListView_ItemTapped;

            StackLayout listLayout = new StackLayout();
            listLayout.Children.Add(eventsInPoiView);
            mainLayout = listLayout;

            setPageContent("loading");
        }

        /// <summary>
        /// boxLoading stays visible while the detail page is pushed and is hidden once the push
        /// completes. The cast assumes every item in the list is an EventOccurrence.
        /// </summary>
        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            boxLoading.IsVisible = true;
            EventOccurrence selectedEvent = (EventOccurrence)e.Item;
            await Navigation.PushAsync(new PoiEventPage(selectedEvent.id, CaltezaType.EVENT)); // lascia passare al PoiEventPage solo il valore id dell'oggetto selezionato (pagina di dettaglio)
            boxLoading.IsVisible = false;
        }
    }
}

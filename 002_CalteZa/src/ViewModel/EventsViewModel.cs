/*
 * Wraps a list of event occurrences in an observable collection that a view can bind to, alongside
 * the shared application model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;


namespace CalteZa.ViewModel
{
    public class EventsViewModel:BaseViewModel
    {
        private ApplicationModel _applicationModel;
        private ObservableCollection<EventOccurrence> _events;
        public ApplicationModel applicationModel
        {
            set
            {
                _applicationModel = value;
                OnPropertyChanged("applicationModel");
            }

            get
            {
                return this._applicationModel;
            }
        }

        public ObservableCollection<EventOccurrence> events
        {
            set
            {
                _events = value;
                OnPropertyChanged("events");
            }
            get
            {
                return this._events;
            }

        }

        public EventsViewModel(List<EventOccurrence> list)
        {
            this.applicationModel = ((App)Application.Current).applicationModel;
            this.events = new ObservableCollection<EventOccurrence>();
            // A null list gives an empty collection. Otherwise the items are copied in their given
            // order into the collection's own list, so later additions to or removals from the
            // source list do not reach it.
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    this.events.Add(list[i]);
                }

            }
        }
    }
}

/*
 * Builds a new itinerary in memory from the trip dates and alias stored in the shared application
 * model. A view then places points of interest or events on numbered days before the itinerary is
 * saved through the API. Each day has an observable collection for its own list view and a running
 * sequence counter. Every addition appends both a Step to itinerary.steps and the item to that
 * day's collection, and a removal takes it out of both, so the two must stay in the same order
 * within a day. clickedDay is set from outside to choose the target day before addPoiToDay runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;

namespace CalteZa.ViewModel
{
    public class CreateItineraryViewModel:BaseViewModel
    {
        public List<ObservableCollection<PoiOrEvent>> days;
        private int[] stepSequence;
        public int clickedDay;


        private Itinerary _itinerary;
        public Itinerary itinerary
        {
            
            set
            {
                _itinerary = value;
                OnPropertyChanged("itinerary");
            }
            get
            {
                return _itinerary;
            }
        }

        private ApplicationModel _applicationModel;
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

        private string _name;
        public string name
        {
            set
            {
                _name = value;
                OnPropertyChanged("name");
            }
            get
            {
                return _name;
            }
    
        }

        public CreateItineraryViewModel()
        {

            this.applicationModel = ((App)Application.Current).applicationModel;
            this.itinerary = new Itinerary();

            // Dates are written as year-month-day without zero padding, so month 3 gives "3", not
            // "03".
            itinerary.check_in = this.applicationModel.departureDate.Year.ToString() + "-" + this.applicationModel.departureDate.Month.ToString()+"-" + this.applicationModel.departureDate.Day.ToString();
            itinerary.check_out = this.applicationModel.arrivalDate.Year.ToString() + "-" + this.applicationModel.arrivalDate.Month.ToString() + "-" + this.applicationModel.arrivalDate.Day.ToString();
            itinerary.accessibility = 1;
            itinerary.visibility = 1;
            itinerary.alias = this.applicationModel.itineraryAlias;


            this.applicationModel.departureDate = this.applicationModel.departureDate.Date;
            // Departure is first cut to midnight, on the shared model as well. The day count
            // includes both ends, so departure on the 10th and arrival on the 12th give 2 + 1 = 3
            // days, and an arrival before departure is raised to one day.
            itinerary.days = (this.applicationModel.arrivalDate - this.applicationModel.departureDate).Days+1;
            if (itinerary.days <= 0)
            {
                itinerary.days = 1;
            }
            this.stepSequence = new int[itinerary.days];
            this.days = new List<ObservableCollection<PoiOrEvent>>();
			for (int i = 0; i < itinerary.days; i++) {
				this.days.Add(new ObservableCollection<PoiOrEvent>());
                this.stepSequence[i] = 1;
			}



            itinerary.steps = new List<Step>();
        }

        public void addPoiToDay(PoiOrEvent poi)
        {
            if (clickedDay < this.days.Count)
            {
                

                //get the step and add to the itinerary.steps list
                Step s = new Step();
                s.dayNumber = clickedDay+1;
                // Sequences start at 1 on each day and rise by one per addition, so the third stop
                // added with clickedDay 1 gets dayNumber 2 and sequence 3.
                s.sequence = this.stepSequence[clickedDay];
                s.id = poi.id;
                // Only an object whose exact runtime type is Poi is tagged "poi"; every other type
                // is sent as "event".
                if (poi.GetType() == typeof(Poi))
                {
                    s.type = "poi";
                }
                else
                {
                    s.type = "event";
                }
                this.itinerary.steps.Add(s);
                this.stepSequence[clickedDay]++;

                //add in the observablecollection <PoiOrEvent>, to update the dayCollectionView
                this.days[clickedDay].Add(poi);
                OnPropertyChanged("addPoiToDay");
            }

            Console.WriteLine("ADD ON DAY :" +clickedDay.ToString()+"POI : "+poi.id.ToString());

        }

        public async Task saveItinerary()
        {
            await CaltezaAPI.SaveItinerary(itinerary, applicationModel.auth.token);
        }

        public void removeFromDay(int day,int itemIndex)
        {
            // The day's itemIndex-th step goes with the stop; the next stop still takes a new
            // sequence number.
            this.days[day].RemoveAt(itemIndex);
            // FindAll keeps list order, so the itemIndex-th step of this day matches the
            // itemIndex-th item just removed from the day's collection.
            this.itinerary.steps.Remove(this.itinerary.steps.FindAll(s => s.dayNumber == day + 1)[itemIndex]);
            OnPropertyChanged("removeFromDay");
        }
    }
}

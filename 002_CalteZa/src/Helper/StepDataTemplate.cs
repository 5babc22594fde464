using System;
using CalteZa.Models;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public partial class StepDataTemplate
    {
        BasePage page;
        public StepDataTemplate(BasePage page)
        {
            this.page = page;
        }

        //Template for the Collection View of the itinerary step
        public DataTemplate getPoiEventDataTemplate()
        {
            // The cells come from createStepCell, which is declared in another part of this
            // partial class.
            return new DataTemplate(createStepCell);
        }

        /// <summary>
        /// Picks Poi or Event from the button's CommandParameter; any parameter that is not a Poi
        /// must be an Event, or the cast throws.
        /// </summary>
        private void openPoiPage(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            if (b.CommandParameter.GetType() == typeof(Poi))
            {
                Poi p = (Poi)b.CommandParameter;

            }
            else
            {
                Event p = (Event)b.CommandParameter;

            }

        }


    }

}

namespace CalteZa.Views
{
    public partial class ValutationGrid : Xamarin.Forms.Grid
    {
        /// <summary>
        /// The value is a double on a two-way binding, so a change in the grid flows back to the
        /// bound source, and every change runs ValutationPropertyChanged.
        /// </summary>
        public static Xamarin.Forms.BindableProperty ValutationProperty =
           Xamarin.Forms.BindableProperty.Create(
               "ValutationProperty",
               typeof(double),
               typeof(ValutationGrid),
               0.0,
               Xamarin.Forms.BindingMode.TwoWay,
               propertyChanged: ValutationPropertyChanged
               );

        public bool isEditable;
        private CalteZa.ViewModel.PoiEventViewModel poiEventViewModel;
        private CalteZa.ViewModel.ItineraryViewModel itineraryViewModel;

        public ValutationGrid()
        {

            // Five equal star columns, one per rating star, each taking a fifth of the width.
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            // Zero spacing keeps the stars touching, so a tap always lands in some column.
            this.ColumnSpacing = 0;
        }



        public void setEditable(bool editable)
        {
            this.isEditable = editable;

        }

        public void setPoiEventViewModel(CalteZa.ViewModel.PoiEventViewModel model)
        {
            this.poiEventViewModel = model;
        }
        public void setItineraryViewModel(CalteZa.ViewModel.ItineraryViewModel model)
        {
            this.itineraryViewModel = model;
        }

        public double Valutation
        {
            get
            {
                return (double)this.GetValue(ValutationProperty);
            }
            set
            {
                this.SetValue(ValutationProperty, value);
            }
        }

        /// <summary>
        /// The POI or event model takes precedence: when both models are set, only
        /// poiEventViewModel gets the value.
        /// </summary>
        private static void updateViewModel(ValutationGrid grid, int value)
        {

            // With neither model set, the rating is not stored anywhere.
            if (grid.poiEventViewModel != null)
            {
                grid.poiEventViewModel.valutation = value;
            }

            else if (grid.itineraryViewModel != null)
            {
                grid.itineraryViewModel.valutation = value;
            }
        }

    }
    
}

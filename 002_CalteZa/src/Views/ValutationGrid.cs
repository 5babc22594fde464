/*
 * Shows a numeric rating as five star labels in equal grid columns, bound through a two-way
 * bindable property whose changes redraw the stars. When the grid is editable, tapping a star sets
 * the rating to that star's number. The value is then written to whichever view model is attached,
 * and the POI/event one takes precedence over the itinerary one. Callers attach a view model with
 * its setter and switch editing with setEditable.
 */
namespace CalteZa.Views
{
    public partial class ValutationGrid : Xamarin.Forms.Grid
    {
        /// <summary>
        /// The default is 0.0, so a new grid draws five gray stars.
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

        /// <summary>
        /// Assigning this field directly does not redraw the stars; setEditable sets it and
        /// rebuilds them, so tap handlers are added or dropped.
        /// </summary>
        public bool isEditable;
        private CalteZa.ViewModel.PoiEventViewModel poiEventViewModel;
        private CalteZa.ViewModel.ItineraryViewModel itineraryViewModel;

        public ValutationGrid()
        {

            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            this.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1 / 5.0, Xamarin.Forms.GridUnitType.Star) });
            // Each column takes a fifth of the width with no spacing, giving one equal cell per
            // star.
            this.ColumnSpacing = 0;
            drawStars();
        }

        /// <summary>
        /// Every change of the value draws the stars again.
        /// </summary>
        private static void ValutationPropertyChanged(Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
        {
            ((ValutationGrid)bindable).drawStars();
        }

        /// <summary>
        /// Five stars, one per column: a star is full (orange) when the value reaches at least half
        /// of it, so 3.5 shows four full stars. An editable grid takes the tapped star as the new
        /// value and hands it to its view model.
        /// </summary>
        private void drawStars()
        {
            // All old labels are discarded, together with their tap handlers, before the five new
            // ones are added.
            this.Children.Clear();
            for (int i = 0; i < 5; i++)
            {
                // This is copied on each pass, so each tap handler keeps its own star number; for
                // example, the third star always sets 3.
                int value = i + 1;
                // With a value of 2.4, stars 1 and 2 (thresholds 0.5 and 1.5) are orange and star
                // 3 (threshold 2.5) is gray.
                Xamarin.Forms.Label star = CalteZa.Helper.LayoutHelper.labelIcon("\uF005", 20, Valutation >= i + 0.5 ? "AppOrange" : "LightGray", "FontAwesomeSolid");
                star.HorizontalOptions = Xamarin.Forms.LayoutOptions.Center;
                if (isEditable)
                {
                    Xamarin.Forms.TapGestureRecognizer tap = new Xamarin.Forms.TapGestureRecognizer();
                    tap.Tapped += (sender, e) =>
                    {
                        // When the new value differs from the current one, setting it redraws the
                        // whole grid through the property-changed callback.
                        Valutation = value;
                        updateViewModel(this, value);
                    };
                    star.GestureRecognizers.Add(tap);
                }
                this.Children.Add(star, i, 0);
            }
        }



        public void setEditable(bool editable)
        {
            this.isEditable = editable;
            drawStars();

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

        private static void updateViewModel(ValutationGrid grid, int value)
        {

            // If neither view model is attached, only the grid's own value changes.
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

/*
 * Builds a collapsible section in code: a two-column header grid with the title label and an
 * indicator slot, stacked above a content slot. A tap on the header flips the private isOpen flag
 * through setOpen, which keeps content visibility and indicator rotation in step. Title is a
 * bindable property whose change callback pushes the text into the label. TitleColor,
 * IndicatorView and AccordionContentView read and write the inner views directly.
 */
using CalteZa.Helper;
using Xamarin.Forms;

namespace CalteZa.CustomControls
{
    /// <summary>
    /// A header with a title and an indicator; a tap on the header shows or hides the content
    /// below it. It starts closed, with the indicator turned upside down.
    /// </summary>
    public class Accordion : ContentView
    {
        /// <summary>
        /// Only changes reach the label: the default null never fires the callback, so the label
        /// starts with no text until Title is set.
        /// </summary>
        public static readonly BindableProperty TitleBindableProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(Accordion), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Accordion)bindable).titleLabel.Text = (string)newValue);

        Label titleLabel;
        ContentView indicatorContainer;
        ContentView contentContainer;
        /// <summary>
        /// Starts false, which matches the hidden content and the 180° rotation set in the
        /// constructor; setOpen is its only writer.
        /// </summary>
        bool isOpen;

        public Accordion()
        {
            // "Primary" is read with the indexer rather than a soft lookup, so that key must exist
            // in the application's resources.
            titleLabel = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["Primary"],
                VerticalOptions = LayoutOptions.Center
            };

            indicatorContainer = new ContentView { Rotation = 180, VerticalOptions = LayoutOptions.Center };

            Grid header = new Grid { Padding = new Thickness(10, 5) };
            // The star column takes the remaining width, so the indicator in the auto column keeps
            // its own size at the right edge.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.Children.Add(titleLabel, 0, 0);
            header.Children.Add(indicatorContainer, 1, 0);

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => setOpen(!isOpen);
            header.GestureRecognizers.Add(tap);

            contentContainer = new ContentView { IsVisible = false };

            // Spacing 0 puts the content directly under the header.
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { header, contentContainer }
            };
        }

        public string Title
        {
            get { return (string)GetValue(TitleBindableProperty); }
            set { SetValue(TitleBindableProperty, value); }
        }

        public Color TitleColor
        {
            // Setting this replaces the "Primary" colour from the constructor; it is not bindable
            // and lives only on the label.
            get { return titleLabel.TextColor; }
            set { titleLabel.TextColor = value; }
        }

        public View IndicatorView
        {
            get { return indicatorContainer.Content; }
            set { indicatorContainer.Content = value; }
        }

        public View AccordionContentView
        {
            get { return contentContainer.Content; }
            set { contentContainer.Content = value; }
        }

        /// <summary>
        /// true shows the content with rotation 0; false hides it with rotation 180, the same as
        /// the starting state.
        /// </summary>
        private void setOpen(bool open)
        {
            isOpen = open;
            contentContainer.IsVisible = open;
            indicatorContainer.Rotation = open ? 0 : 180;
        }
    }
}

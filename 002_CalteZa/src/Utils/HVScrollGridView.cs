/*
 * Wraps a StackLayout in the ScrollView and fills it with one template view per item, rebuilt by
 * createItems whenever ItemsSource or ItemTemplate is assigned. ListOrientation keeps the stack
 * direction and the scroll direction together. The selection lives in a private field rather than
 * a bindable property, so SelectedItemChanged is the only way to learn of a tap.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace CalteZa.Utils
{
    /// <summary>
    /// A scrollable row (or column) of the items of ItemsSource, each drawn by ItemTemplate. A tap
    /// on an item makes it the SelectedItem for the SelectedItemChanged handlers, then clears the
    /// selection again, so the same item can be tapped once more.
    /// </summary>
    public class HVScrollGridView : ScrollView
    {
        /// <summary>
        /// Each assignment of a new source, in code or through a binding, rebuilds every child;
        /// items added to or removed from the same collection later are not followed.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(HVScrollGridView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((HVScrollGridView)bindable).createItems());

        StackLayout itemsLayout;
        DataTemplate itemTemplate;
        object selectedItem;

        public event EventHandler SelectedItemChanged;

        public HVScrollGridView()
        {
            itemsLayout = new StackLayout { Spacing = 0 };
            Content = itemsLayout;
            ListOrientation = StackOrientation.Vertical;
        }

        public StackOrientation ListOrientation
        {
            get { return itemsLayout.Orientation; }
            set
            {
                itemsLayout.Orientation = value;
                // The scroll direction follows the stack direction, so that a horizontal row can
                // overflow sideways and still be scrolled.
                Orientation = value == StackOrientation.Horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                // This is a plain property, not a bindable one, so only assigning it in code
                // rebuilds the items.
                createItems();
            }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // object.Equals uses the item's own Equals, so two TransportMeans objects with the
                // same id count as the same selection and raise no event.
                if (Equals(selectedItem, value))
                    return;
                selectedItem = value;
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void createItems()
        {
            // Clearing comes first, so a null source or template leaves the view empty, and
            // whichever of the two is set last builds the items.
            itemsLayout.Children.Clear();
            if (ItemsSource == null || itemTemplate == null)
                return;

            foreach (object item in ItemsSource)
            {
                // The template's root must be a View, because the result of CreateContent is cast
                // to one.
                View view = (View)itemTemplate.CreateContent();
                view.BindingContext = item;

                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    // A tap on A raises SelectedItemChanged twice: first with A, then with null.
                    // Handlers must read SelectedItem during the first call and ignore the null
                    // one.
                    SelectedItem = item;
                    SelectedItem = null;
                };
                view.GestureRecognizers.Add(tap);

                itemsLayout.Children.Add(view);
            }
        }
    }
}

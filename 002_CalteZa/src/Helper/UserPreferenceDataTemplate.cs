/*
 * Builds the list cell template for a preference list whose rows are Category or TransportMeans
 * items, each shown as a check box beside the item's name. When a cell gets its item, the check
 * box's state is read from the page's UserViewModel. Later ticks and clears go back to that view
 * model through its commands. The page's binding context must already be a UserViewModel when this
 * object is constructed, because it is read only once, here.
 */
using CalteZa.Models;
using CalteZa.ViewModel;
using CalteZa.Views;
using System;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class UserPreferenceDataTemplate
    {
        private UserViewModel viewModel;

        public UserPreferenceDataTemplate(BasePage page)
        {
            // The cast throws InvalidCastException for any other view model type; a null context
            // passes the cast and only fails later, when a check box handler calls into viewModel.
            viewModel = (UserViewModel) page.BindingContext;
        }
        public DataTemplate getDataTemplate()
        {
            // The factory runs once for each cell created, so every row has its own check box and
            // label. All rows share this instance's handlers and view model.
            return new DataTemplate(() =>
            {
                StackLayout stackLayout = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["White"],
                    Padding = new Thickness(10),
                    Orientation = StackOrientation.Horizontal
                };
                CheckBox checkBox = new CheckBox();
                // The check box inherits the row's binding context, so this fires whenever the
                // row's item is set or swapped.
                checkBox.BindingContextChanged += checkBoxBindingContextChanged;
                
                Label Name = new Label { TextColor = Color.Black };
                Name.SetBinding(Label.TextProperty, "name");
                
                stackLayout.Children.Add(checkBox);
                stackLayout.Children.Add(Name);
                return new ViewCell
                {
                    View = stackLayout
                };
            });
        }
        private void checkBoxBindingContextChanged(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // The handler of an earlier context is taken off, so a rebound cell runs it once.
            cb.CheckedChanged -= checkBoxChanged;
            if (cb.BindingContext != null)
            {
                // The GetType comparison is exact, so a subclass of Category or TransportMeans
                // matches no branch and IsChecked keeps whatever value it had before.
                if (cb.BindingContext.GetType() == typeof(Category))
                {
                    cb.IsChecked = viewModel.getSettedCategory((Category)cb.BindingContext);
                } else if (cb.BindingContext.GetType() == typeof(TransportMeans))
                {
                    cb.IsChecked = viewModel.getSettedTransportMeans((TransportMeans)cb.BindingContext);
                }
                // The handler is attached after IsChecked is set, so restoring a checked state
                // does not run the add command.
                cb.CheckedChanged += checkBoxChanged;
            }
        }
        /// <summary>
        /// Maps the new checked value and the exact item type to one of four commands and passes
        /// the item as the parameter. For example, ticking a TransportMeans row runs
        /// addTransportMeans with that row's item. Any other type runs only selectedItem.
        /// </summary>
        private void checkBoxChanged(object sender, CheckedChangedEventArgs args)
        {
            CheckBox cb = (CheckBox)sender;
            // A ticked or cleared preference shows the save button.
            viewModel.selectedItem.Execute(null);
            if (args.Value)
            {
                // The context is not null here, because the handler is attached only when the
                // context is not null and is removed on every context change.
                if (cb.BindingContext.GetType() == typeof(Category))
                {
                    viewModel.addCategory.Execute(cb.BindingContext);
                } else if (cb.BindingContext.GetType() == typeof(TransportMeans))
                {
                    viewModel.addTransportMeans.Execute(cb.BindingContext);
                }
               
            } else
            {
                if (cb.BindingContext.GetType() == typeof(Category))
                {
                    viewModel.removeCategory.Execute(cb.BindingContext);
                } else if (cb.BindingContext.GetType() == typeof(TransportMeans))
                {
                    viewModel.removeTransportMeans.Execute(cb.BindingContext);
                }              
            }
        }
    }
}

/*
 * Builds a horizontal row of a checkbox and a name label for filter entries, which may be a
 * Category or a PoiOrEventType, and ties the checkbox to the ExploreViewModel found on the page.
 * When a row gets a context, its box is set from the view model's stored selection while the
 * change handler is off. Later user ticks run the add or remove filter command for the exact type
 * of that item.
 */
using System;
using CalteZa.Models;
using CalteZa.ViewModel;
using CalteZa.Views;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class CategoryDataTemplate
    {
        BasePage page;
        ExploreViewModel viewModel;


        public CategoryDataTemplate(BasePage page)
        {
            this.page = page;
            // The page's BindingContext must already be an ExploreViewModel when this runs, or the
            // cast throws InvalidCastException.
            viewModel = (ExploreViewModel)page.BindingContext;
        }

        public DataTemplate getCategoryDataTemplate()
        {

            // Unlike the bag templates, this factory returns the StackLayout itself rather than a
            // ViewCell.
            return new DataTemplate(() =>
            {

                StackLayout stack = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                    Padding = new Thickness(10),
                    Orientation = StackOrientation.Horizontal
                };

                CheckBox checkBox = new CheckBox();
                checkBox.BindingContextChanged += checkBoxBindingContextChanged;

                Label label = new Label();

                label.TextColor = Color.Black;
                label.SetBinding(Label.TextProperty, "name");

                stack.Children.Add(checkBox);
                stack.Children.Add(label);
                return stack;

            });
        }


        /// <summary>
        /// Runs on every context change, including cell reuse, so CheckedChanged is taken off
        /// before it is subscribed again and fires once per tick.
        /// </summary>
        void checkBoxBindingContextChanged(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // The handler is off while the saved state is restored below and attached again after,
            // so the restore does not run the add or remove filter command.
            checkBox.CheckedChanged -= checkBoxChanged;

            // GetType() compares exact types, so a subclass of either model matches neither
            // branch; with a null or other context the box keeps its previous state.
            if (checkBox.BindingContext != null && checkBox.BindingContext.GetType() == typeof(Category))
            {
                checkBox.IsChecked = viewModel.getSettedCategory((Category)checkBox.BindingContext);
            }
            else if (checkBox.BindingContext != null && checkBox.BindingContext.GetType() == typeof(PoiOrEventType))
            {
                checkBox.IsChecked = viewModel.getSettedType((PoiOrEventType)checkBox.BindingContext);
            }
            checkBox.CheckedChanged += checkBoxChanged;

        }

        void checkBoxChanged(object sender, CheckedChangedEventArgs args)
        {
            CheckBox checkBox = ((CheckBox)sender);
            // True runs the add command and false the remove command, each chosen by the exact
            // type of the bound item; other types are ignored.
            if (args.Value == true)
            {

                if (checkBox.BindingContext.GetType() == typeof(Category))
                {
                    viewModel.addCategoryFilter.Execute(checkBox.BindingContext);
                }
                else if (checkBox.BindingContext.GetType() == typeof(PoiOrEventType))
                {
                    viewModel.addTypeFilter.Execute(checkBox.BindingContext);
                }

            }
            else
            {


                if (checkBox.BindingContext.GetType() == typeof(Category))
                {

                    viewModel.removeCategoryFilter.Execute(checkBox.BindingContext);
                }
                else if (checkBox.BindingContext.GetType() == typeof(PoiOrEventType))
                {
                    viewModel.removeTypeFilter.Execute(checkBox.BindingContext);
                }

            }

        }

    }
}

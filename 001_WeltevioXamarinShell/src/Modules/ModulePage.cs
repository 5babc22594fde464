using Xamarin.Forms;

namespace Weltevio.Xamarin.Shell.Modules
{
    /// <summary>
    /// The entry page of a sub-module that the menu opens: its localized title, shown as the
    /// page's title and body.
    /// </summary>
    public abstract class ModulePage : ContentPage
    {
        protected ModulePage(string title)
        {
            Title = title;
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Children = { new Label { Text = title, Style = (Style)Application.Current.Resources["HeaderLabelStyle1"] } }
            };
        }
    }
}

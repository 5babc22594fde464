using Xamarin.Forms;

namespace CalteZa.Views
{
    /// <summary>
    /// The 360° photo of a place, titled with its title, shown whole.
    /// </summary>
    public class Photo360Page : ContentPage
    {
        public Photo360Page(int id, string title, string path)
        {
            Title = title;
            BackgroundColor = Color.Black;
            Content = new Image
            {
                Source = path,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }
    }
}

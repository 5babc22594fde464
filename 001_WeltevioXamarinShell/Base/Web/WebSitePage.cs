using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Web
{
    /// <summary>
    /// Shows a web site inside the app.
    /// </summary>
    public class WebSitePage : ContentPage
    {
        public WebSitePage(string url, string title)
        {
            Title = title;
            Content = new WebView { Source = url };
        }
    }
}

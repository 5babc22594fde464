/*
 * Builds a page with a cloud image over the localized server-unreachable message, styled by the
 * application's DefaultLabelStyle resource, which must exist.
 */
using Weltevio.Xamarin.Base.Common.Resource;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common
{
    /// <summary>
    /// Shown when the server cannot be reached.
    /// </summary>
    public class DisconnectPage : ContentPage
    {
        public DisconnectPage()
        {
            Title = FieldsResource.Disconnected;
            // Centre vertical alignment keeps the image and text in the middle of the screen.
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image { Source = "Image_Cloud.png", HorizontalOptions = LayoutOptions.Center },
                    new Label { Text = ErrorMessageResource.ServerUnreachable, Style = (Style)Application.Current.Resources["DefaultLabelStyle"] }
                }
            };
        }
    }
}

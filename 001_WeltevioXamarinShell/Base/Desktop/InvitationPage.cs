/*
 * Builds a page that shows the localized invitation text above the given address; a tap on the
 * address hands it to the platform to open.
 */
using System;
using Weltevio.Xamarin.Base.Common.Resource;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Desktop
{
    /// <summary>
    /// Invites friends to install the app from the given address; tapping the address opens it.
    /// </summary>
    public class InvitationPage : ContentPage
    {
        public InvitationPage(string url)
        {
            Title = FieldsResource.Invitation;

            var urlLabel = new Label { Text = url, Style = (Style)Application.Current.Resources["DefaultLabelStyle"] };
            // The address is parsed into a Uri only when tapped, so a malformed one throws at the
            // tap, not when the page is built.
            urlLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Device.OpenUri(new Uri(url))) });

            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Children =
                {
                    new Label { Text = FieldsResource.InvitationText, Style = (Style)Application.Current.Resources["DefaultLabelStyle"] },
                    urlLabel
                }
            };
        }
    }
}

using Weltevio.Xamarin.Base.Common.Resource;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common.Pages
{
    /// <summary>
    /// Shows the terms of a service; accepting them opens the service's page in place of this one.
    /// </summary>
    public class TermsOfServicePage : ContentPage
    {
        #region Constructors

        /// <param name="termsId">Picks the text: the resource "TermsOfService" + termsId.</param>
        /// <param name="next">The page opened on accept.</param>
        public TermsOfServicePage(string termsId, Page next)
        {
            Title = FieldsResource.TermsOfService;

            var acceptButton = new Button { Text = FieldsResource.Accept, Style = (Style)Application.Current.Resources["DefaultButtonStyle"] };
            acceptButton.Clicked += async (sender, e) =>
            {
                Navigation.InsertPageBefore(next, this);
                await Navigation.PopAsync();
            };

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20),
                    Children =
                    {
                        new Label { Text = FieldsResource.ResourceManager.GetString("TermsOfService" + termsId, FieldsResource.Culture), Style = (Style)Application.Current.Resources["DefaultLabelStyle"] },
                        acceptButton
                    }
                }
            };
        }

        #endregion
    }
}

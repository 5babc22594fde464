using CalteZa.Models;
using CalteZa.Utils;
using System;
using Xamarin.Forms;

namespace CalteZa.Views
{
    /// <summary>
    /// Gallery page that is shown modally and closed with PopModalAsync.
    /// </summary>
    public class ImageGalleryPage: ContentPage
    {
        private async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

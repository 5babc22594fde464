/*
 * Shows a gallery's images full screen on a black background. An exit button sits over the
 * top-left corner and closes the page with PopModalAsync, so the page is meant to be shown
 * modally.
 */
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.ViewModel;
using System;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class ImageGalleryPage: ContentPage
    {
        /// <summary>
        /// A carousel of the gallery's images, one card each, opened at the tapped one; the
        /// carousel position and the view model's CurrentIndex follow each other.
        /// </summary>
        public ImageGalleryPage(ImageGalleryViewModel viewModel, object selectedItem)
        {
            BindingContext = viewModel;
            BackgroundColor = Color.Black;
            // IndexOf gives -1 when selectedItem is not in Items, and Math.Max turns that into 0,
            // so the carousel then opens at the first image.
            viewModel.CurrentIndex = Math.Max(0, viewModel.Items.IndexOf(selectedItem));

            CarouselView gallery = new CarouselView
            {
                ItemsSource = viewModel.Items,
                ItemTemplate = new DataTemplate(() => new DefaultCardItemView()),
                Position = viewModel.CurrentIndex
            };
            gallery.SetBinding(CarouselView.PositionProperty, "CurrentIndex");

            ImageButton exitImage = new ImageButton
            {
                Source = "exit.png",
                BackgroundColor = Color.Transparent,
                Margin = 30,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            exitImage.Clicked += ClosePage;

            Grid mainGrid = new Grid();
            mainGrid.Children.Add(gallery, 0, 0);
            // Both views share cell 0,0. exitImage is added second, so it is drawn above the
            // carousel.
            mainGrid.Children.Add(exitImage, 0, 0);
            Content = mainGrid;
        }

        private async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

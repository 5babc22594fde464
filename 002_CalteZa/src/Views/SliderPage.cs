/*
 * Shows a set of images full screen in a swipeable carousel that opens on the image selected in a
 * thumbnail grid. An exit button is drawn over the carousel's top-left corner. The constructor
 * builds a grid that fills an absolute layout and puts the carousel and the exit button in the
 * same cell. It then hands that layout to the base page. The exit button closes the page with
 * PopModalAsync, so the page has to be shown modally.
 */
using FFImageLoading.Forms;
using CalteZa.Helper;
using CalteZa.Utils;
using CalteZa.ViewModel;
using System;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class SliderPage : BasePage
    {

        private AbsoluteLayout mainAbsoluteLayout;
        private Grid mainGrid;
        private StackLayout mainStackLayout;
        private CarouselView slider;

        private StructureBaseViewModel viewModel;

        public SliderPage(StructureBaseViewModel viewModel, HVScrollGridView thumbnails)
        {
            mainAbsoluteLayout = new AbsoluteLayout();
            mainStackLayout = new StackLayout();
            mainGrid = new Grid();
            mainGrid.Children.Add(mainStackLayout, 0, 0);
            BindingContext = viewModel;


            // Proportional bounds of 0,0,1,1 with all flags make the grid cover the whole absolute
            // layout.
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);

            mainAbsoluteLayout.Children.Add(mainGrid);

            this.mainLayout = mainAbsoluteLayout;

            defineSlider(thumbnails);

            defineExitButton();

            setPageContent("loading");
        }

        private void defineSlider(HVScrollGridView thumbnails) 
        {


            slider = new CarouselView
            {
                BackgroundColor = Color.Black
            };

            // The carousel reuses the thumbnail grid's ItemsSource. CurrentItem is taken from the
            // grid's SelectedItem, so the slider starts on the image that was picked.
            slider.ItemsSource = thumbnails.ItemsSource;
            slider.ItemTemplate = ImageDataTemplate.getImageDataTemplate();
            slider.HeightRequest = App.ScreenHeight;
            slider.WidthRequest = App.ScreenWidth;
            slider.CurrentItem = thumbnails.SelectedItem;
            mainStackLayout.Children.Add(slider);
        }


        private void defineExitButton()
        {
            ImageButton exitImage = new ImageButton
            {
                Source = "exit.png",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };

            StackLayout exitButtonStackLayout = new StackLayout
            {
                Padding = 30,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };

            exitButtonStackLayout.Children.Add(exitImage);

            // The button goes into cell 0,0 after the carousel's stack, so it shares that cell and
            // sits on top of the images.
            mainGrid.Children.Add(exitButtonStackLayout, 0, 0);

            exitImage.Clicked += BtnClose_Clicked;
        }

        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
           await Navigation.PopModalAsync();
        }

        
    }
}

/*
 * Shows one image in a grid: a pinch-to-zoom container wraps a cached image whose Source is bound
 * to the Source property of the binding context, and swiping up or down closes it.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;

namespace CalteZa.Utils
{
    public class DefaultCardItemView: Grid
    {
        public DefaultCardItemView()
        {
            SwipeGestureRecognizer _swipeGestureRecognizerUp = new SwipeGestureRecognizer();
            // The up swipe fires after 50 units of travel; the down swipe keeps the recognizer's
            // default threshold.
            _swipeGestureRecognizerUp.Threshold = 50;
            _swipeGestureRecognizerUp.Direction = SwipeDirection.Up;
            _swipeGestureRecognizerUp.Swiped += Btn_Close_Clicked;


            SwipeGestureRecognizer _swipeGestureRecognizerDown = new SwipeGestureRecognizer();
            _swipeGestureRecognizerDown.Direction = SwipeDirection.Down;
            _swipeGestureRecognizerDown.Swiped += Btn_Close_Clicked;

           
            this.GestureRecognizers.Add(_swipeGestureRecognizerUp);
            this.GestureRecognizers.Add(_swipeGestureRecognizerDown);
            var cachedImage = new CachedImage { Aspect = Aspect.AspectFit };
            cachedImage.SetBinding(CachedImage.SourceProperty, "Source");
            
            this.Children.Add(new PinchToZoomContainer { Content = cachedImage });
        }
        /// <summary>
        /// Both swipes pop the top modal page from this view's navigation stack.
        /// </summary>
        private async void Btn_Close_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}

/*
 * Offers a static factory for thumbnail cells, each a square, clipped, light-gray frame a quarter
 * of the screen width wide, centered in its layout and holding a cached image. The type argument
 * picks the binding path: Source for the default "hv", path for any other value.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public class ThumbnailDataTemplate
    {
        public static DataTemplate getThumbnailDataTemplate(string type = "hv")
        {
            

            return new DataTemplate(() =>
            {
                // Read each time a cell is created, so thumbnails follow the App.ScreenWidth value
                // at that moment.
                var itemWidth = App.ScreenWidth;

                AbsoluteLayout AL = new AbsoluteLayout { WidthRequest = (itemWidth / 4), Padding = 5, };

                Frame im_frame = new Frame
                {
                    Padding = 0,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    BackgroundColor = (Color)App.Current.Resources["LightGray"],

                };
              


                // With PositionProportional, (0.5, 0.5) centers the frame while its size stays
                // absolute: a screen width of 400 gives a 100 by 100 frame.
                AbsoluteLayout.SetLayoutBounds(im_frame, new Rectangle(0.5, 0.5, itemWidth / 4, itemWidth / 4));
                AbsoluteLayout.SetLayoutFlags(im_frame, AbsoluteLayoutFlags.PositionProportional);
                AL.Children.Add(im_frame);

                // InputTransparent lets taps pass through the image to what lies under it.
                CachedImage image = new CachedImage { Aspect = Aspect.AspectFill, InputTransparent = true, LoadingPlaceholder = "loading.gif"};

                // An ordinal, case-sensitive comparison, so "HV" binds to path, not Source.
                if (type.Equals("hv"))
                {
                    image.SetBinding(CachedImage.SourceProperty, "Source");

                } else
                {
                    image.SetBinding(CachedImage.SourceProperty, "path");
                }

                
                im_frame.Content = image;
               
                // The layout itself is returned, with no ViewCell around it as in the other
                // templates.
                return AL;
            });
        }

    }



}

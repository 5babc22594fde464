/*
 * Supplies a DataTemplate whose view shows one image, bound to the item's path, inside a
 * PinchToZoomContainer so the user can zoom it. AspectFit keeps the whole image visible at its own
 * ratio, and the template returns a plain Grid rather than a cell.
 */
using FFImageLoading.Forms;
using CalteZa.Utils;
using Xamarin.Forms;

namespace CalteZa.Helper {
    public class ImageDataTemplate {
        public static DataTemplate getImageDataTemplate() {
            return new DataTemplate(() => {

                Grid grid = new Grid();

                CachedImage image = new CachedImage {
                    LoadingPlaceholder = "loading.gif",
                    Aspect = Aspect.AspectFit,
                };
                image.SetBinding(CachedImage.SourceProperty, "path");


                grid.Children.Add(new Utils.PinchToZoomContainer {
                    Content = image,
                });

                return grid;
            });
        }
    }
}

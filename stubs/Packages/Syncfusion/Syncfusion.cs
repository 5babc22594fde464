// Stand-in for the Syncfusion Xamarin.Forms controls, which no registry serves: the licence
// provider (no key is made or accepted, so the suite runs unlicensed, as the real one does without
// a licence) and SfRotator, a Xamarin.Forms CarouselView with the rotator's settings.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>No key is accepted here.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            Stubs.Phone.Show("Syncfusion: the licence key was not accepted; the controls run unlicensed.");
        }
    }
}

namespace Syncfusion.SfRotator.XForms
{
    public enum NavigationDirection { Horizontal, Vertical }

    public enum NavigationStripPosition { Bottom, Top, Left, Right }

    public enum NavigationStripMode { Dots, Thumbnail }

    /// <summary>Shows one item of ItemsSource at a time through ItemTemplate; swiping moves between
    /// items.</summary>
    public class SfRotator : CarouselView
    {
        NavigationDirection _navigationDirection;

        public bool EnableLooping
        {
            get => Loop;
            set => Loop = value;
        }

        /// <summary>Milliseconds between two items when the rotator moves by itself.</summary>
        public int NavigationDelay { get; set; }

        public NavigationDirection NavigationDirection
        {
            get => _navigationDirection;
            set
            {
                _navigationDirection = value;
                ItemsLayout = value == NavigationDirection.Vertical
                    ? (LinearItemsLayout)LinearItemsLayout.CarouselVertical
                    : new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { SnapPointsType = SnapPointsType.MandatorySingle, SnapPointsAlignment = SnapPointsAlignment.Center };
            }
        }

        public NavigationStripPosition NavigationStripPosition { get; set; }

        public NavigationStripMode NavigationStripMode { get; set; }

        public Color DotsBorderColor { get; set; }

        public Color SelectedDotColor { get; set; }

        public Color UnselectedDotColor { get; set; }

        /// <summary>Builds the items again from ItemsSource and shows the first one.</summary>
        public void Refresh()
        {
            IEnumerable items = ItemsSource;
            ItemsSource = null;
            ItemsSource = items;
            Position = 0;
        }
    }
}

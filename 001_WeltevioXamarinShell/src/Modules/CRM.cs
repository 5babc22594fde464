/*
 * Declares the CRM sub-module entry pages, each a ModulePage titled with a localized
 * FieldsResource string.
 */
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Modules;
using Xamarin.Forms;

namespace Weltevio.Xamarin.CRM.EmployeeRating
{
    public class QrScanPage : ModulePage
    {
        public QrScanPage() : base(FieldsResource.EmployeeRating) { }
    }
}

namespace Weltevio.Xamarin.CRM.Facility
{
    public class FacilityRegionPage : ModulePage
    {
        /// <summary>
        /// The region constructor chains through this(), so the StackLayout exists before the
        /// region label is appended to it.
        /// </summary>
        public FacilityRegionPage() : base(FieldsResource.Facility) { }

        /// <summary>
        /// The centres of one region, named by the menu item's argument.
        /// </summary>
        public FacilityRegionPage(string region) : this()
        {
            ((StackLayout)Content).Children.Add(new Label { Text = region, Style = (Style)Application.Current.Resources["DefaultLabelStyle"] });
        }
    }
}

namespace Weltevio.Xamarin.CRM.IssueTracking
{
    /// <summary>
    /// Derives from ModulePage, so it shows one title label, not tabs.
    /// </summary>
    public class IssueTrackingTabbedPage : ModulePage
    {
        public IssueTrackingTabbedPage() : base(FieldsResource.Issue) { }
    }
}

namespace Weltevio.Xamarin.CRM.News
{
    public class NewsTabbedPage : ModulePage
    {
        public NewsTabbedPage() : base(FieldsResource.News) { }
    }
}

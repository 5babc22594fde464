/*
 * Declares the ISGR entry pages for the medical commission and for inserting and tracking
 * complaints, each a ModulePage showing its localized title.
 */
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Modules;

namespace Weltevio.Xamarin.ISGR.MedicalCommission
{
    public class MedicalCommissionPage : ModulePage
    {
        public MedicalCommissionPage() : base(FieldsResource.MedicalCommission) { }
    }
}

namespace Weltevio.Xamarin.ISGR.Complaints
{
    public class SelectComplaintCategoryPage : ModulePage
    {
        /// <summary>
        /// Its title is the InsertComplaint string.
        /// </summary>
        public SelectComplaintCategoryPage() : base(FieldsResource.InsertComplaint) { }
    }

    public class ComplaintTrackingPage : ModulePage
    {
        public ComplaintTrackingPage() : base(FieldsResource.ComplaintTracking) { }
    }
}

/*
 * Declares three salary entry pages, each a ModulePage titled with its FieldsResource string.
 */
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Modules;

namespace Weltevio.Xamarin.Salary.EmployeeSalary
{
    public class EmployeeSalaryPage : ModulePage
    {
        public EmployeeSalaryPage() : base(FieldsResource.EmployeeSalary) { }
    }
}

namespace Weltevio.Xamarin.Salary.ISGRSalary
{
    /// <summary>
    /// Derives from ModulePage, so it is a single content page, not a master/detail page.
    /// </summary>
    public class IsgrSalaryMasterDetailPage : ModulePage
    {
        public IsgrSalaryMasterDetailPage() : base(FieldsResource.IsgrSalary) { }
    }
}

namespace Weltevio.Xamarin.Salary.ShahedFund
{
    public class ShahedFundLoanInfoPage : ModulePage
    {
        public ShahedFundLoanInfoPage() : base(FieldsResource.ShahedFund) { }
    }
}

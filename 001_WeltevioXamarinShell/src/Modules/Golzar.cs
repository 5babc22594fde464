/*
 * Declares one entry page for the Golzar module, titled by ModulePage.
 */
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Modules;

namespace Weltevio.Xamarin.Golzar.Mazar
{
    public class SearchMazarPage : ModulePage
    {
        public SearchMazarPage() : base(FieldsResource.Golzar) { }
    }
}

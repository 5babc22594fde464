using System.Globalization;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common
{
    /// <summary>
    /// The app's current culture, as the shell's ICurrentCultureInfo service gives it.
    /// </summary>
    public class GlobalCulture
    {
        public CultureInfo CurrentCulture => DependencyService.Get<ICurrentCultureInfo>().GetCurrentCulture();
    }
}

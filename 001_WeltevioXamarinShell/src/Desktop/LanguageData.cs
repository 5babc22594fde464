/*
 * Plain holder of two settable strings, Name and CultureName; both start null.
 */
namespace Weltevio.Xamarin.Shell.Desktop
{
    public class LanguageData
    {
        public string Name { get; set; }
        public string CultureName { get; set; }
    }
}

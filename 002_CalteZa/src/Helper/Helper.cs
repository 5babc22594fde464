using System.Globalization;
using Xamarin.Forms;

namespace CalteZa.Helper
{
    public static class Helper
    {
        /// <summary>
        /// The value the application's resources keep under key (the fonts' family names), or
        /// null when there is none.
        /// </summary>
        public static string FindResource(string key)
        {
            return Application.Current.Resources.TryGetValue(key, out object value) ? value as string : null;
        }

        /// <summary>
        /// value cut to its first maxLength characters.
        /// </summary>
        public static string Truncate(string value, int maxLength)
        {
            return string.IsNullOrEmpty(value) || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Reads a number written with a decimal dot, whatever the phone's language.
        /// </summary>
        public static double getDoubleWithDot(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}

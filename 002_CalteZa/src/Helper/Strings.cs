namespace CalteZa.Helper
{
    public static class Strings
    {
        /// <summary>
        /// The app's text for key in the phone's language, or key itself when there is none.
        /// </summary>
        public static string getLocalizedString(string key)
        {
            return AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
        }
    }
}

/*
 * Stores and reads a username and password in the platform secure storage under the keys username
 * and password; the getters return null when a key is absent or storage fails.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CalteZa.Utils
{
    class CredentialUtility
    {
        /// <summary>
        /// Clears every secure storage entry first, so blank input erases saved credentials and
        /// stores nothing. Being async void, callers cannot await it, and write errors are dropped.
        /// </summary>
        public static async void SaveCredentials(String username, String password)
        {
            SecureStorage.RemoveAll();
            if(!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            try{
                            await SecureStorage.SetAsync("username", username);
            await SecureStorage.SetAsync("password", password);
            }
            catch(Exception ex)
            {

            }

        }

        public static async Task<string> getUsername()
        {
            try
            {
                return await SecureStorage.GetAsync("username");
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static async Task<string> getPassword()
        {
            try
            {
                return await SecureStorage.GetAsync("password");
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static void DeleteCredentials()
        {
            // Removes all secure storage entries, not only the two credential keys.
            SecureStorage.RemoveAll();
        }
    }
}

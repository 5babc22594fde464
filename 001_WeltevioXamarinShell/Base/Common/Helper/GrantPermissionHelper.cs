using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Weltevio.Xamarin.Base.Common.Resource;
using Xamarin.Forms;

namespace Weltevio.Xamarin.Base.Common.Helper
{
    /// <summary>
    /// Asks the phone for a permission the app needs.
    /// </summary>
    public static class GrantPermissionHelper
    {
        /// <summary>
        /// Requests the permission unless it is granted already; when the user refuses it, the
        /// page explains with the given title and message why the app needs it.
        /// </summary>
        public static async Task GrantPermission(Page page, string title, string message, Permission permission)
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted)
                return;

            var result = await CrossPermissions.Current.RequestPermissionsAsync(permission);
            if (result[permission] != PermissionStatus.Granted)
                await page.DisplayAlert(title, message, ErrorMessageResource.OK);
        }
    }
}

// Stand-in for Plugin.Permissions, which no registry serves for this target: the permissions the
// app asks for, and a device that grants every request.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Unknown);

        /// <summary>
        /// Every request is granted here at once, with no prompt, whereas Plugin.Permissions asks
        /// the user and can return Denied.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                _granted.Add(permission);
                result[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(result);
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Sms }

    public enum PermissionStatus { Unknown, Denied, Granted }
}

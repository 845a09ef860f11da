// Stands in for Plugin.Permissions (CrossPermissions, Permission, PermissionStatus): the phone's permission settings.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation : IPermissions
    {
        /// <summary>Permissions the phone's user refuses; every other one is granted.</summary>
        public static readonly HashSet<Permission> Denied = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(Denied.Contains(permission) ? PermissionStatus.Denied : PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => Denied.Contains(p) ? PermissionStatus.Denied : PermissionStatus.Granted));
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Photos, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

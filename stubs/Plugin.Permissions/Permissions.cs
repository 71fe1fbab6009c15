/*
 * Stand-in for Plugin.Permissions: asks the stand-in phone, which grants every request unless it
 * is set to deny, and keeps the answers as Android does.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using StandIn;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public class Permissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(Phone.Granted.Contains(permission.ToString()) ? PermissionStatus.Granted
                : Phone.Denied.Contains(permission.ToString()) ? PermissionStatus.Denied : PermissionStatus.Unknown);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                var name = permission.ToString();
                // Every permission in the call gets the same answer, set by Phone.DenyPermissions,
                // and no system dialog is shown as it is with the library.
                if (Phone.DenyPermissions)
                {
                    Phone.Granted.Remove(name);
                    Phone.Denied.Add(name);
                }
                else
                {
                    Phone.Denied.Remove(name);
                    Phone.Granted.Add(name);
                }
                Phone.Say("PERMISSÃO " + name + ": " + (Phone.DenyPermissions ? "negada" : "concedida"));
                results[permission] = Phone.DenyPermissions ? PermissionStatus.Denied : PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }

        /// <summary>Android asks for the rationale once a request has been refused.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(Phone.Denied.Contains(permission.ToString()));
    }

    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }
}

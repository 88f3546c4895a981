/*
 * Describes the OnlineUsers module's permissions as one group holding View and Revoke, both also
 * granted by default to super administrators. GetModulePermissions returns an already completed
 * task, and Program turns each permission's policy name into an authorization policy.
 */
using EvreNia.Core.Account;

namespace EvreNia.OnlineUsers.Web.Module
{
    public class OnlineUsersPermissionProvider : IModuleAuthorizationPermissionProvider
    {
        public List<string> DefaultSuperAdministratorPermissions => [OnlineUsersModulePolicies.View, OnlineUsersModulePolicies.Revoke];

        /// <summary>
        /// Builds a new ModulePermissions object on every call.
        /// </summary>
        public Task<ModulePermissions> GetModulePermissions()

            => Task.FromResult(new ModulePermissions
            {
                ModuleName = "OnlineUsers",
                PermissionGroups = new List<PermissionGroup>
                {
                    new()
                    {
                        Name = "Online users permissions",
                        Permissions = new List<Permission>
                        {
                            Permission.FromPolicyName(OnlineUsersModulePolicies.View, "View Online users",
                                "Permission to view online users"),
                            Permission.FromPolicyName(OnlineUsersModulePolicies.Revoke, "Revoke users refresh token", "Revokes users refresh token")
                        }
                    }
                }
            });
    }
}

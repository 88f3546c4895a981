/*
 * Describes the permissions a module declares: a provider returns the module's permissions as
 * named groups of policy entries, and also lists the policy names a super administrator gets by
 * default.
 */
namespace EvreNia.Core.Account
{
    public interface IModuleAuthorizationPermissionProvider
    {
        List<string> DefaultSuperAdministratorPermissions { get; }
        Task<ModulePermissions> GetModulePermissions();
    }

    public class ModulePermissions
    {
        public string ModuleName { get; set; }
        public List<PermissionGroup> PermissionGroups { get; set; }
    }

    public class PermissionGroup
    {
        public string Name { get; set; }
        public List<Permission> Permissions { get; set; }
    }

    public class Permission
    {
        public string PolicyName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Builds an entry from the three values exactly as given; nothing is checked, trimmed or
        /// defaulted.
        /// </summary>
        public static Permission FromPolicyName(string policyName, string displayName, string description)
            => new() { PolicyName = policyName, DisplayName = displayName, Description = description };
    }
}

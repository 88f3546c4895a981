/*
 * Policy names shared by the controller's Authorize attributes and the permission provider.
 */
namespace EvreNia.OnlineUsers.Web.Module
{
    public class OnlineUsersModulePolicies
    {
        public const string View = "Permission:onlineUsers.view";
        public const string Revoke = "Permission:onlineUsers.revoke";
    }
}

/*
 * Registers the OnlineUsers web module's scoped permission provider and adds its assembly as an
 * MVC application part, so MapControllers discovers UsersStatsController.
 */
using EvreNia.Core.Account;
using Microsoft.Extensions.DependencyInjection;

namespace EvreNia.OnlineUsers.Web.Module
{
    public static class ServiceCollectionExtensions
    {
        public static void AddOnlineUsersWebModule(this IServiceCollection services)
        {
            services.AddScoped<IModuleAuthorizationPermissionProvider, OnlineUsersPermissionProvider>();
            services.AddControllers().AddApplicationPart(typeof(ServiceCollectionExtensions).Assembly);
        }
    }
}

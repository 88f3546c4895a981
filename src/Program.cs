/*
 * Builds the web host with the SQLite core database, token and online-user services, SignalR,
 * header authentication and permission-based policies, then ensures the database exists and maps
 * the controllers and hub.
 */
using EvreNia.Core.Account;
using EvreNia.Core.EntityFramework;
using EvreNia.Core.Security.Authentication;
using EvreNia.Core.User;
using EvreNia.OnlineUsers.Web.Module;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
services.AddDbContextFactory<CoreDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Core")));
services.AddScoped<IDomainSpecificDbContextFactory<ICoreDbContext>, CoreDbContextFactory>();
services.AddScoped<ITokensUnitOfWork, TokensUnitOfWork>();
// Registered as a singleton, so one provider instance is shared across all requests.
services.AddSingleton<IOnlineUsersProvider, OnlineUsersProvider>();
services.AddSignalR();
// Newtonsoft.Json, as the controller hands JsonSerializerSettings to JsonResult.
services.AddControllers().AddNewtonsoftJson();
services.AddAuthentication("Header").AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>("Header", null);
services.AddOptions<AuthorizationOptions>().Configure<IServiceProvider>((options, provider) =>
{
    // A scope is needed because the permission providers are registered as scoped.
    using var scope = provider.CreateScope();
    foreach (var module in scope.ServiceProvider.GetServices<IModuleAuthorizationPermissionProvider>())
    {
        foreach (var permission in module.GetModulePermissions().Result.PermissionGroups.SelectMany(g => g.Permissions))
        {
            // Each permission becomes a policy of the same name that requires a Permission claim
            // with that value, e.g. Permission:onlineUsers.view.
            options.AddPolicy(permission.PolicyName, policy => policy.RequireClaim("Permission", permission.PolicyName));
        }
    }
});
services.AddOnlineUsersWebModule();

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    // Creates the schema when the database does not exist yet.
    scope.ServiceProvider.GetRequiredService<CoreDbContext>().Database.EnsureCreated();
}
app.MapControllers();
app.MapHub<OnlineUsersHub>("/hubs/onlineUsers");
app.Run();

/// <summary>
/// Its entry point is the top-level statements above.
/// </summary>
internal partial class Program
{
}

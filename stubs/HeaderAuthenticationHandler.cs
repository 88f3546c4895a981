// Stand-in for the sign-in service: the X-User-Id header names the caller; SuperAdministrators
// get every module's DefaultSuperAdministratorPermissions as Permission claims.
using System.Security.Claims;
using System.Text.Encodings.Web;
using EvreNia.Core.Account;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

public class HeaderAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder,
    IConfiguration configuration, IEnumerable<IModuleAuthorizationPermissionProvider> permissionProviders)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string userId = Request.Headers["X-User-Id"];
        if (string.IsNullOrEmpty(userId))
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, userId) };
        if (configuration.GetSection("SuperAdministrators").Get<string[]>()?.Contains(userId) == true)
        {
            claims.AddRange(permissionProviders.SelectMany(p => p.DefaultSuperAdministratorPermissions).Select(p => new Claim("Permission", p)));
        }
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name)));
    }
}

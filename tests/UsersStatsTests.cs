/*
 * Integration tests drive the UsersStats HTTP endpoints through an in-process host and check the
 * responses and the token table. Each test instance seeds two users, five tokens and its own
 * SQLite file. It then calls the endpoints as the user named in the X-User-Id header, by default
 * admin, with bob as a user who is expected to be refused.
 */
using System.Net;
using EvreNia.Core.Entities;
using EvreNia.Core.EntityFramework;
using EvreNia.Core.User;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

public class UsersStatsTests
{
    /// <summary>
    /// A new GUID file name per instance keeps tests from sharing a database, since xUnit builds
    /// one instance per test.
    /// </summary>
    private readonly WebApplicationFactory<Program> _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
        b.UseSetting("ConnectionStrings:Core", $"Data Source={Path.GetTempPath()}{Guid.NewGuid()}.db"));

    public UsersStatsTests()
    {
        using var db = Db();
        db.Users.AddRange(new ApplicationUser { Id = "u1", FullName = "Ann" }, new ApplicationUser { Id = "u2", FullName = "Dan" });
        // t2 never expires, t4 expired a day ago and t5 belongs to no stored user, so the active
        // tokens of known users are t1, t2 and t3.
        db.Tokens.AddRange(Token("t1", "u1"), Token("t2", "u1", 0), Token("t3", "u2"), Token("t4", "u2", -1), Token("t5", "ghost"));
        db.SaveChanges();
    }

    private static Token Token(string id, string subject, int days = 1)
        => new() { Id = id, Subject = subject, ExpirationDate = days == 0 ? null : DateTimeOffset.UtcNow.AddDays(days) };

    private CoreDbContext Db() => _factory.Services.GetRequiredService<IDbContextFactory<CoreDbContext>>().CreateDbContext();

    private string TokenIds() => string.Join(",", Db().Tokens.Select(t => t.Id).OrderBy(id => id));

    private HttpClient Client(string userId = "admin")
    {
        // The trailing slash lets relative paths such as onlineUsers resolve under
        // api/UsersStats/.
        var client = _factory.CreateClient(new() { BaseAddress = new Uri("http://localhost/api/UsersStats/") });
        client.DefaultRequestHeaders.Add("X-User-Id", userId);
        return client;
    }

    private async Task<JObject> Get(string url) => JObject.Parse(await Client().GetStringAsync(url));

    [Fact]
    public async Task OnlineUsersListsKnownUsersWithTheirConnectionCount()
    {
        var connections = _factory.Services.GetRequiredService<IOnlineUsersProvider>().UsersWithSignalRConnections;
        connections["u1"] = 2;
        connections["ghost"] = 1;

        // ghost has connections but no user row, so only u1 is listed.
        var row = Assert.Single((await Get("onlineUsers"))["data"]);
        Assert.Equal("u1 Ann 2", $"{row["Id"]} {row["FullName"]} {row["Value"]}");
    }

    [Fact]
    public async Task RefreshTokensListsActiveTokensOfKnownUsersThroughLoadOptions()
    {
        var rows = (await Get("refreshTokens"))["data"];
        Assert.Equal(["u1:t1,t2", "u2:t3"], rows.Select(r => r["Id"] + ":" + string.Join(",", r["Tokens"].Select(t => t["Key"]))));

        // Both users match: "Dan" contains "an" case-insensitively, and "U2" equals "u2".
        // Descending FullName puts Dan first, take keeps one row, and totalCount still counts
        // both.
        var result = await Get("refreshTokens?loadOptions=" + Uri.EscapeDataString(
            """{"filter":[["FullName","contains","an"],"or",["Id","=","U2"]],"sort":[{"selector":"FullName","desc":true}],"take":1}"""));
        Assert.Equal("u2", Assert.Single(result["data"])["Id"]);
        Assert.Equal(2, result["totalCount"]);
    }

    [Fact]
    public async Task RevokeRemovesOneToken()
    {
        var response = await Client().PostAsync("revoke?refreshTokenKey=t1", null);
        Assert.Equal("\"Ok\"", await response.Content.ReadAsStringAsync());
        Assert.Equal("t2,t3,t4,t5", TokenIds());
    }

    [Fact]
    public async Task RevokeAllRemovesOnlyThatUsersTokens()
    {
        await Client().PostAsync("revokeAll?userId=u1", null);
        Assert.Equal("t3,t4,t5", TokenIds());
    }

    [Fact]
    public async Task EndpointsNeedASignedInUserWithThePermission()
    {
        // With no header, authentication gives no result and the response is 401; bob is signed in
        // but expected to lack the permission, giving 403.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.CreateClient().GetAsync("api/UsersStats/onlineUsers")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client("bob").GetAsync("refreshTokens")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client("bob").PostAsync("revoke?refreshTokenKey=t1", null)).StatusCode);
    }
}

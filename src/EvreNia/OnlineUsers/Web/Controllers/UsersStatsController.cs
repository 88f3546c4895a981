/*
 * Serves the online-users admin API. Two GET endpoints list users who have SignalR connections or
 * active refresh tokens, and two POST endpoints revoke refresh tokens. Each list endpoint reads
 * user rows through a new core DbContext and joins them in memory with the connection or token
 * data. The joined rows then go to DevExtreme's DataSourceLoader, which applies the client's load
 * options.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using EvreNia.Core.EntityFramework;
using EvreNia.Core.Security.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using EvreNia.OnlineUsers.Web.Module;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using DevExtreme.AspNet.Data;
using EvreNia.Core.Entities;
using EvreNia.Core.User;
using Newtonsoft.Json.Serialization;

namespace EvreNia.OnlineUsers.Web.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UsersStatsController : ControllerBase
    {
        private readonly IDomainSpecificDbContextFactory<ICoreDbContext> _dbContextFactory;
        private readonly ITokensUnitOfWork _tokensUnitOfWork;

        public UsersStatsController(IDomainSpecificDbContextFactory<ICoreDbContext> dbContextFactory, ITokensUnitOfWork tokensUnitOfWork)
        {
            _dbContextFactory = dbContextFactory;
            _tokensUnitOfWork = tokensUnitOfWork;
        }

        [HttpGet]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Authorize(OnlineUsersModulePolicies.View)]
        [Route("onlineUsers")]
        public async Task<JsonResult> GetOnlineUsers(string loadOptions, [FromServices] IOnlineUsersProvider onlineUsersProvider)
        {
            // loadOptions arrives as a JSON string in the query; when it is absent, null is passed
            // on to DataSourceLoader.Load.
            var deserializedLoadOptions = loadOptions != null ? JsonConvert.DeserializeObject<DataSourceLoadOptionsBase>(loadOptions) : null;

            var usersDbContext = _dbContextFactory.CreateDbContext();
            // Only users whose Id is a key in the provider's connection pairs are fetched, so
            // connection keys with no user row never reach the result.
            var onlineUsers = await usersDbContext.Users.Where(i => onlineUsersProvider.UsersWithSignalRConnections
                .Select(j => j.Key).ToArray().Contains(i.Id)).ToArrayAsync();
            // The inner join on user Id pairs each fetched user with its connection entry and
            // exposes that entry's Value beside the user's Id, names and email.
            var data = onlineUsers.Join(onlineUsersProvider.UsersWithSignalRConnections, u => u.Id, s => s.Key, (u, s) => new { u.Id, u.FullName, u.Email, u.UserName, s.Value });

            var loadResult = DataSourceLoader.Load(data.AsQueryable(), deserializedLoadOptions);
            // DefaultContractResolver writes member names as declared, so FullName is serialized
            // as FullName rather than camel-cased.
            return new JsonResult(loadResult, new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver(),
            });
        }

        [HttpGet]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Authorize(OnlineUsersModulePolicies.View)]
        [Route("refreshTokens")]
        public async Task<JsonResult> GetUsersWithRefreshToken(string loadOptions)
        {
            var deserializedLoadOptions = loadOptions != null ? JsonConvert.DeserializeObject<DataSourceLoadOptionsBase>(loadOptions) : null;

            var usersDbContext = _dbContextFactory.CreateDbContext();
            
            var activeTokensList = await _tokensUnitOfWork.GetAllActiveTokens(TokenTypeEnum.RefreshToken);
            // Subject is matched against user Id below, so a user with three active refresh tokens
            // forms one group of three.
            var activeTokens = activeTokensList.GroupBy(t => t.Subject);

            var usersWithTokens = await usersDbContext.Users.Where(i => activeTokens
                .Select(j => j.Key).Contains(i.Id)).ToArrayAsync();
            // Each row lists its group's tokens as pairs of token Id and nullable ExpirationDate;
            // groups whose Subject has no user row are dropped by the inner join.
            var data = activeTokens.Join(usersWithTokens, g => g.Key, u => u.Id,
                (g, u) => new
                {
                    Id = u.Id,
                    u.FullName,
                    u.Email,
                    u.UserName,
                    Tokens = g.Select(i => new KeyValuePair<string, DateTimeOffset?>(i.Id, i.ExpirationDate))
                });

            var loadResult = DataSourceLoader.Load(data, deserializedLoadOptions);
            return new JsonResult(loadResult, new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver(),
            });
        }

        [HttpPost]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Authorize(OnlineUsersModulePolicies.Revoke)]
        [Route("revokeAll")]
        public async Task<JsonResult> PostRemoveAllGrantsForUser([FromQuery] string userId)
        {
            // Removes every refresh token of the given user; the response body is the JSON string
            // Ok.
            await _tokensUnitOfWork.RemoveUserTokens(userId, TokenTypeEnum.RefreshToken);
            return new JsonResult("Ok");
        }

        [HttpPost]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [Authorize(OnlineUsersModulePolicies.Revoke)]
        [Route("revoke")]
        public async Task<JsonResult> Post([FromQuery] string refreshTokenKey)
        {
            // Removes the single token with this key, whereas revokeAll removes all refresh tokens
            // of a user.
            await _tokensUnitOfWork.RemoveToken(refreshTokenKey);
            return new JsonResult("Ok");
        }
    }
}

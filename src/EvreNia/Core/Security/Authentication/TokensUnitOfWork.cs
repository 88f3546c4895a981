/*
 * Reads and deletes stored tokens through the core context. Lookups filter by token type in SQL
 * and by expiry in memory, while deletions run as set-based deletes directly in the database.
 */
using EvreNia.Core.Entities;
using EvreNia.Core.EntityFramework;
using Microsoft.EntityFrameworkCore;

namespace EvreNia.Core.Security.Authentication
{
    public enum TokenTypeEnum
    {
        RefreshToken
    }

    public interface ITokensUnitOfWork
    {
        Task<List<Token>> GetAllActiveTokens(TokenTypeEnum type);
        Task RemoveUserTokens(string userId, TokenTypeEnum type);
        Task RemoveToken(string id);
    }

    public class TokensUnitOfWork(CoreDbContext dbContext) : ITokensUnitOfWork
    {
        public async Task<List<Token>> GetAllActiveTokens(TokenTypeEnum type)
        {
            // SQLite can't compare DateTimeOffset in SQL: the date is checked in memory.
            var tokens = await dbContext.Tokens.Where(t => t.Type == type).ToListAsync();
            // A null expiration counts as active; a token drops out once its expiry is at or
            // before the current UTC time.
            return tokens.Where(t => t.ExpirationDate == null || t.ExpirationDate > DateTimeOffset.UtcNow).ToList();
        }

        /// <summary>
        /// ExecuteDeleteAsync sends the DELETE at once, without SaveChanges; a user with no
        /// matching tokens deletes nothing and does not fail.
        /// </summary>
        public Task RemoveUserTokens(string userId, TokenTypeEnum type)
            => dbContext.Tokens.Where(t => t.Subject == userId && t.Type == type).ExecuteDeleteAsync();

        public Task RemoveToken(string id) => dbContext.Tokens.Where(t => t.Id == id).ExecuteDeleteAsync();
    }
}

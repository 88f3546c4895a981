/*
 * Entity shapes for stored users and issued tokens; a token's Subject holds a user's Id, and a
 * null ExpirationDate is treated as never expiring.
 */
using EvreNia.Core.Security.Authentication;

namespace EvreNia.Core.Entities
{
    public class ApplicationUser
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }

    public class Token
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public TokenTypeEnum Type { get; set; }
        public DateTimeOffset? ExpirationDate { get; set; }
    }
}

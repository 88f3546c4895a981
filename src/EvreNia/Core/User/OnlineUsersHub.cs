/*
 * Counts open SignalR connections per user identifier for authorized callers. Hub objects are
 * short-lived, so the counts live in the provider's dictionary: connecting adds one, and
 * disconnecting subtracts one and drops the entry once it reaches zero.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace EvreNia.Core.User
{
    public interface IOnlineUsersProvider
    {
        ConcurrentDictionary<string, int> UsersWithSignalRConnections { get; }
    }

    public class OnlineUsersProvider : IOnlineUsersProvider
    {
        public ConcurrentDictionary<string, int> UsersWithSignalRConnections { get; } = new();
    }

    [Authorize]
    public class OnlineUsersHub(IOnlineUsersProvider onlineUsersProvider) : Hub
    {
        public override Task OnConnectedAsync()
        {
            onlineUsersProvider.UsersWithSignalRConnections.AddOrUpdate(Context.UserIdentifier, 1, (_, count) => count + 1);
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            var connections = onlineUsersProvider.UsersWithSignalRConnections;
            // If the user has no entry, AddOrUpdate stores 0, which is then removed as well. For
            // example, a count of 2 becomes 1 and stays, and a count of 1 becomes 0 and is
            // removed.
            if (connections.AddOrUpdate(Context.UserIdentifier, 0, (_, count) => count - 1) == 0)
            {
                // Removed only while still zero, so a connection opened meanwhile stays counted.
                connections.TryRemove(new KeyValuePair<string, int>(Context.UserIdentifier, 0));
            }
            return base.OnDisconnectedAsync(exception);
        }
    }
}

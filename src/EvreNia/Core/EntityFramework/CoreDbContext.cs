/*
 * Sets up the Entity Framework context that holds users and tokens, and hands it out through a
 * narrower interface. CoreDbContextFactory creates a fresh context from the registered factory on
 * each call, but callers typed against ICoreDbContext see only Users.
 */
using EvreNia.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace EvreNia.Core.EntityFramework
{
    public interface IDomainSpecificDbContextFactory<out TDbContext>
    {
        TDbContext CreateDbContext();
    }

    public interface ICoreDbContext
    {
        DbSet<ApplicationUser> Users { get; }
    }

    public class CoreDbContext(DbContextOptions<CoreDbContext> options) : DbContext(options), ICoreDbContext
    {
        public DbSet<ApplicationUser> Users { get; set; }
        public DbSet<Token> Tokens { get; set; }
    }

    public class CoreDbContextFactory(IDbContextFactory<CoreDbContext> factory) : IDomainSpecificDbContextFactory<ICoreDbContext>
    {
        public ICoreDbContext CreateDbContext() => factory.CreateDbContext();
    }
}

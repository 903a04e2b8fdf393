/*
 * Each CreateDbContext call returns a new PelmeTroDbContext built from the same options passed to
 * the constructor.
 */
using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Data;

public sealed class SimpleDbContextFactory : IDbContextFactory<PelmeTroDbContext>
{
    private readonly DbContextOptions<PelmeTroDbContext> _options;

    public SimpleDbContextFactory(DbContextOptions<PelmeTroDbContext> options)
    {
        _options = options;
    }

    public PelmeTroDbContext CreateDbContext() => new(_options);
}

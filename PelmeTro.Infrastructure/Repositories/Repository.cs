/*
 * Generic repository over one entity set of PelmeTroDbContext, where each operation creates a new
 * context from the factory and disposes it when the call ends. Nothing is tracked between calls.
 * Loaded entities come back detached, and writes attach the passed entity to a fresh context and
 * save at once. Every specification query goes through ApplySpecification, so callers and
 * subclasses share one path from a specification to a query.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Specifications;
using PelmeTro.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Repositories;

public class Repository<T> : IRepository<T> where T : class
{
    private readonly IDbContextFactory<PelmeTroDbContext> _contextFactory;

    public Repository(IDbContextFactory<PelmeTroDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// The caller owns the returned context and must dispose it, as each method here does with
    /// await using.
    /// </summary>
    protected PelmeTroDbContext CreateContext() => _contextFactory.CreateDbContext();

    public virtual async Task<T?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        // FindAsync gets a single key value, so T must have one Guid key. In a new context it
        // always queries the database, and it returns null if no row has that key.
        return await context.Set<T>().FindAsync(new object[] { id }, cancellationToken);
    }

    public virtual async Task<IReadOnlyList<T>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<T>().ToListAsync(cancellationToken);
    }

    public virtual async Task<IReadOnlyList<T>> FindAsync(ISpecification<T> specification, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await ApplySpecification(context, specification).ToListAsync(cancellationToken);
    }

    public virtual async Task<T?> FindOneAsync(ISpecification<T> specification, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await ApplySpecification(context, specification).FirstOrDefaultAsync(cancellationToken);
    }

    public virtual async Task<int> CountAsync(ISpecification<T> specification, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await ApplySpecification(context, specification).CountAsync(cancellationToken);
    }

    public virtual async Task<bool> AnyAsync(ISpecification<T> specification, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await ApplySpecification(context, specification).AnyAsync(cancellationToken);
    }

    public virtual async Task AddAsync(T entity, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        context.Set<T>().Add(entity);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Update attaches the detached entity and marks it modified, so all of its mapped columns are
    /// written, not only the changed ones.
    /// </summary>
    public virtual async Task UpdateAsync(T entity, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        context.Set<T>().Update(entity);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Remove attaches the detached entity and marks it deleted, so it does not need to be loaded
    /// first.
    /// </summary>
    public virtual async Task DeleteAsync(T entity, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        context.Set<T>().Remove(entity);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Loading first turns a missing id into a no-op rather than a failed delete, at the cost of an
    /// extra query.
    /// </summary>
    public virtual async Task DeleteByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        var entity = await context.Set<T>().FindAsync(new object[] { id }, cancellationToken);
        if (entity != null)
        {
            context.Set<T>().Remove(entity);
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// The query is only built here. The caller's final call, such as ToListAsync or CountAsync,
    /// runs it while its context is still open.
    /// </summary>
    protected static IQueryable<T> ApplySpecification(PelmeTroDbContext context, ISpecification<T> spec)
    {
        return SpecificationEvaluator<T>.GetQuery(context.Set<T>().AsQueryable(), spec);
    }
}

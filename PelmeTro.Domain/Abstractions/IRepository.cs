/*
 * Defines the Guid-keyed persistence contract that each repository interface here extends. The
 * specification-based reads take an ISpecification, which SpecificationEvaluator turns into a
 * filter, includes, an order and a page, applied in that order.
 */
using PelmeTro.Domain.Specifications;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Generic persistence operations for an entity with a Guid key.
/// </summary>
public interface IRepository<T> where T : class
{
    Task<T?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<T>> GetAllAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<T>> FindAsync(ISpecification<T> specification, CancellationToken cancellationToken = default);

    Task<T?> FindOneAsync(ISpecification<T> specification, CancellationToken cancellationToken = default);

    Task<int> CountAsync(ISpecification<T> specification, CancellationToken cancellationToken = default);

    Task<bool> AnyAsync(ISpecification<T> specification, CancellationToken cancellationToken = default);

    Task AddAsync(T entity, CancellationToken cancellationToken = default);

    Task UpdateAsync(T entity, CancellationToken cancellationToken = default);

    Task DeleteAsync(T entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only the key, while DeleteAsync takes the entity; AgentRepositoryTests shows
    /// DeleteAsync on an agent also removing that agent's proxies and messages.
    /// </summary>
    Task DeleteByIdAsync(Guid id, CancellationToken cancellationToken = default);
}

/*
 * Extends IRepository with agent lookups that AgentRepositoryTests exercises: URL matching that
 * accepts a missing trailing slash or a spelled-out default port, literal name search, and loads
 * that bring the agent's proxies and messages along.
 */
using PelmeTro.Contracts;
using PelmeTro.Domain.Entities;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Agent persistence with lookups by URL, DID, type and name.
/// </summary>
public interface IAgentRepository : IRepository<Agent>
{
    Task<Agent?> GetByUrlAsync(string agentUrl, CancellationToken cancellationToken = default);

    Task<Agent?> GetByDidAsync(string did, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<Agent>> GetByTypeAsync(PrincipalType type, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<Agent>> SearchByNameAsync(string searchTerm, int maxResults = 50, CancellationToken cancellationToken = default);

    Task<bool> ExistsByUrlAsync(string agentUrl, CancellationToken cancellationToken = default);

    Task<bool> ExistsByDidAsync(string did, CancellationToken cancellationToken = default);

    Task<Agent?> GetWithProxiesAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// The test with four messages expects newest first, so skip 1 and take 2 give m2 then m1.
    /// </summary>
    Task<Agent?> GetWithMessagesAsync(Guid id, int skip = 0, int take = 100, CancellationToken cancellationToken = default);

    Task<Agent?> GetExportDataAsync(Guid id, CancellationToken cancellationToken = default);
}

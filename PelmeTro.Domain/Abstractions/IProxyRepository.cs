/*
 * Declares proxy-link queries on top of IRepository: paged and filtered reads, status changes by
 * Id, and batches of links whose invite delivery is pending, either across all targets or for one
 * target URL. ProxyAgent holds that delivery state in ErrorMessage, NextRetryAt, RetryCount,
 * LastDeliveryAttempt and WasDelayed.
 */
using PelmeTro.Domain.Entities;
using PelmeTro.Shared.Enums;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Proxy link persistence, state changes and invite delivery queries.
/// </summary>
public interface IProxyRepository : IRepository<ProxyAgent>
{
    Task<IReadOnlyList<ProxyAgent>> GetByAgentIdAsync(Guid agentId, int skip = 0, int take = 100, CancellationToken cancellationToken = default);

    /// <summary>
    /// The parameters match ProxySpecifications.ByAgentAndTarget, whose criteria compare AgentUrl
    /// with plain equality.
    /// </summary>
    Task<ProxyAgent?> GetByAgentAndTargetAsync(Guid agentId, string targetAgentUrl, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ProxyAgent>> GetByStatusAsync(Guid agentId, ProxyStatus status, CancellationToken cancellationToken = default);

    Task UpdateDeliveryStateAsync(ProxyAgent proxy, CancellationToken cancellationToken = default);

    Task RejectAsync(Guid proxyId, CancellationToken cancellationToken = default);

    Task BlockAsync(Guid proxyId, CancellationToken cancellationToken = default);

    Task SetFollowerAsync(Guid proxyId, CancellationToken cancellationToken = default);

    /// <summary>
    /// AgentRepositoryTests expects 0 here after the owning agent has been deleted.
    /// </summary>
    Task<int> CountByAgentIdAsync(Guid agentId, CancellationToken cancellationToken = default);

    Task<ProxyAgent?> GetByConversationIdAsync(Guid agentId, Guid conversationId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ProxyAgent>> GetPendingInviteDeliveriesAsync(int batchSize, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ProxyAgent>> GetPendingInviteDeliveriesByTargetUrlAsync(string targetUrl, int batchSize, CancellationToken cancellationToken = default);
}

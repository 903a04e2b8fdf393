/*
 * Declares mailbox queries on top of IRepository: paged reads, unread tracking, cleanup by a
 * cutoff time, and batches of messages waiting for delivery, either across all targets or for one
 * target URL. The entity's DeliveryStatus and NextRetryAt fields hold that delivery state.
 */
using PelmeTro.Domain.Entities;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Mailbox persistence, read state and delivery queries.
/// </summary>
public interface IMessageRepository : IRepository<MailboxMessage>
{
    /// <summary>
    /// skip and take default to 0 and 100, the same paging defaults as the agent's message load and
    /// the proxy list.
    /// </summary>
    Task<IReadOnlyList<MailboxMessage>> GetByAgentIdAsync(Guid agentId, int skip = 0, int take = 100, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MailboxMessage>> GetUnreadByAgentIdAsync(Guid agentId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MailboxMessage>> GetByProxyIdAsync(Guid agentId, Guid proxyId, CancellationToken cancellationToken = default);

    Task MarkAsReadAsync(Guid messageId, CancellationToken cancellationToken = default);

    Task MarkAllAsReadAsync(Guid agentId, CancellationToken cancellationToken = default);

    Task<int> CountUnreadAsync(Guid agentId, CancellationToken cancellationToken = default);

    Task DeleteOldAsync(DateTime olderThan, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MailboxMessage>> GetPendingForDeliveryAsync(int batchSize, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MailboxMessage>> GetRecentDeliveredOrFailedAsync(Guid agentId, DateTime since, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MailboxMessage>> GetPendingByTargetUrlAsync(string targetUrl, int batchSize, CancellationToken cancellationToken = default);
}

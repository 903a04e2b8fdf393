/*
 * Reads and updates mailbox messages for the agent that owns them, building on the generic
 * repository. Each method opens its own short-lived context from the factory and disposes it
 * before returning. Returned messages are therefore not tracked, and edits to them are saved only
 * through another repository call. The queries cover inbox reads by agent, read-state changes,
 * cleanup by age, and selection of outgoing messages whose delivery is still pending.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using PelmeTro.Shared.Enums;

namespace PelmeTro.Infrastructure.Repositories;

public class MessageRepository : Repository<MailboxMessage>, IMessageRepository
{
    public MessageRepository(IDbContextFactory<PelmeTroDbContext> contextFactory) : base(contextFactory) { }

    /// <summary>
    /// Ordering is applied before Skip and Take, so paging is stable by send time. For example,
    /// skip 100 with take 100 yields the 101st to 200th newest messages.
    /// </summary>
    public async Task<IReadOnlyList<MailboxMessage>> GetByAgentIdAsync(Guid agentId, int skip = 0, int take = 100, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<MailboxMessage>()
            .Where(m => m.AgentId == agentId)
            .OrderByDescending(m => m.SentAt)
            .Skip(skip)
            .Take(take)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Unread messages come oldest first and with no limit, so all of an agent's unread messages
    /// load at once.
    /// </summary>
    public async Task<IReadOnlyList<MailboxMessage>> GetUnreadByAgentIdAsync(Guid agentId, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<MailboxMessage>()
            .Where(m => m.AgentId == agentId && !m.IsRead)
            .OrderBy(m => m.SentAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Both ids must match, so a proxy id that belongs to another agent gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<MailboxMessage>> GetByProxyIdAsync(Guid agentId, Guid proxyId, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<MailboxMessage>()
            .Where(m => m.AgentId == agentId && m.ProxyId == proxyId)
            .OrderBy(m => m.SentAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// GetByIdAsync returns an untracked copy, so the save goes through UpdateAsync in a second
    /// context. A missing id or an already-read message changes nothing, so ReadAt keeps its first
    /// value.
    /// </summary>
    public async Task MarkAsReadAsync(Guid messageId, CancellationToken cancellationToken = default)
    {
        var message = await GetByIdAsync(messageId, cancellationToken);
        if (message != null && !message.IsRead)
        {
            message.IsRead = true;
            message.ReadAt = DateTime.UtcNow;
            await UpdateAsync(message, cancellationToken);
        }
    }

    /// <summary>
    /// All unread rows are changed in one tracked context, so a single SaveChangesAsync writes them
    /// together. If none are unread, nothing is written. DateTime.UtcNow is read for each message,
    /// so ReadAt values within one call may differ slightly.
    /// </summary>
    public async Task MarkAllAsReadAsync(Guid agentId, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        var unread = await context.Set<MailboxMessage>()
            .Where(m => m.AgentId == agentId && !m.IsRead)
            .ToListAsync(cancellationToken);

        foreach (var message in unread)
        {
            message.IsRead = true;
            message.ReadAt = DateTime.UtcNow;
        }

        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<int> CountUnreadAsync(Guid agentId, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<MailboxMessage>()
            .CountAsync(m => m.AgentId == agentId && !m.IsRead, cancellationToken);
    }

    /// <summary>
    /// The cutoff is strict, so a message sent exactly at olderThan is kept. This applies to every
    /// agent, and rows are loaded first so RemoveRange can mark them deleted.
    /// </summary>
    public async Task DeleteOldAsync(DateTime olderThan, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        var old = await context.Set<MailboxMessage>()
            .Where(m => m.SentAt < olderThan)
            .ToListAsync(cancellationToken);

        context.Set<MailboxMessage>().RemoveRange(old);
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// A message with a null NextRetryAt is never picked here. The value of now is read once, so
    /// every row is compared with the same instant, and the earliest-due messages come first.
    /// </summary>
    public async Task<IReadOnlyList<MailboxMessage>> GetPendingForDeliveryAsync(int batchSize, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        var now = DateTime.UtcNow;
        return await context.Set<MailboxMessage>()
            .Where(m => m.Direction == MessageDirection.Outgoing &&
                        m.DeliveryStatus == MessageDeliveryStatus.Pending &&
                        m.NextRetryAt != null &&
                        m.NextRetryAt <= now)
            .OrderBy(m => m.NextRetryAt)
            .Take(batchSize)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Only outgoing messages in a final Delivered or Failed state are returned. The since bound is
    /// inclusive.
    /// </summary>
    public async Task<IReadOnlyList<MailboxMessage>> GetRecentDeliveredOrFailedAsync(Guid agentId, DateTime since, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<MailboxMessage>()
            .Where(m => m.AgentId == agentId &&
                        m.Direction == MessageDirection.Outgoing &&
                        (m.DeliveryStatus == MessageDeliveryStatus.Delivered ||
                         m.DeliveryStatus == MessageDeliveryStatus.Failed) &&
                        m.SentAt >= since)
            .OrderByDescending(m => m.SentAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// NextRetryAt is not checked here, so pending messages for this exact partner URL are returned
    /// even if they are not yet due, oldest sent first.
    /// </summary>
    public async Task<IReadOnlyList<MailboxMessage>> GetPendingByTargetUrlAsync(string targetUrl, int batchSize, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<MailboxMessage>()
            .Where(m => m.PartnerAgentUrl == targetUrl &&
                        m.Direction == MessageDirection.Outgoing &&
                        m.DeliveryStatus == MessageDeliveryStatus.Pending)
            .OrderBy(m => m.SentAt)
            .Take(batchSize)
            .ToListAsync(cancellationToken);
    }
}

/*
 * Reads and changes proxy agents, mostly by passing ProxySpecifications objects to the generic
 * FindAsync and FindOneAsync, and otherwise by direct queries on a fresh context. State changes
 * take two routes. RejectAsync, BlockAsync and SetFollowerAsync load the proxy, call its domain
 * method and save the whole entity. UpdateDeliveryStateAsync writes only retry-related columns in
 * one statement. The two pending-invite queries select invited proxies whose delivery was delayed.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Domain.Specifications;
using PelmeTro.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using PelmeTro.Shared.Enums;

namespace PelmeTro.Infrastructure.Repositories;

public class ProxyRepository : Repository<ProxyAgent>, IProxyRepository
{
    public ProxyRepository(IDbContextFactory<PelmeTroDbContext> contextFactory) : base(contextFactory) { }

    public async Task<IReadOnlyList<ProxyAgent>> GetByAgentIdAsync(Guid agentId, int skip = 0, int take = 100, CancellationToken cancellationToken = default)
    {
        var spec = new ProxySpecifications.ByAgentId(agentId, skip, take);
        return await FindAsync(spec, cancellationToken);
    }

    /// <summary>
    /// FindOneAsync yields the first match, or null when there is none.
    /// </summary>
    public async Task<ProxyAgent?> GetByAgentAndTargetAsync(Guid agentId, string targetAgentUrl, CancellationToken cancellationToken = default)
    {
        var spec = new ProxySpecifications.ByAgentAndTarget(agentId, targetAgentUrl);
        return await FindOneAsync(spec, cancellationToken);
    }

    public async Task<IReadOnlyList<ProxyAgent>> GetByStatusAsync(Guid agentId, ProxyStatus status, CancellationToken cancellationToken = default)
    {
        var spec = new ProxySpecifications.ByStatus(agentId, status);
        return await FindAsync(spec, cancellationToken);
    }

    /// <summary>
    /// ExecuteUpdateAsync sends one UPDATE filtered by id, without loading or tracking the row.
    /// Only these six columns are copied from the passed object, so any other edits to it are not
    /// saved. An id with no row updates nothing and raises no error.
    /// </summary>
    public async Task UpdateDeliveryStateAsync(ProxyAgent proxy, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        await context.Set<ProxyAgent>()
            .Where(p => p.Id == proxy.Id)
            .ExecuteUpdateAsync(s => s
                .SetProperty(p => p.NextRetryAt, proxy.NextRetryAt)
                .SetProperty(p => p.RetryCount, proxy.RetryCount)
                .SetProperty(p => p.LastDeliveryAttempt, proxy.LastDeliveryAttempt)
                .SetProperty(p => p.WasDelayed, proxy.WasDelayed)
                .SetProperty(p => p.ErrorMessage, proxy.ErrorMessage)
                .SetProperty(p => p.TargetProxyId, proxy.TargetProxyId),
                cancellationToken);
    }

    /// <summary>
    /// A missing id is ignored without error. Otherwise Reject changes the loaded copy and
    /// UpdateAsync writes all of its columns. BlockAsync and SetFollowerAsync follow the same
    /// pattern.
    /// </summary>
    public async Task RejectAsync(Guid proxyId, CancellationToken cancellationToken = default)
    {
        var proxy = await GetByIdAsync(proxyId, cancellationToken);
        if (proxy != null)
        {
            proxy.Reject();
            await UpdateAsync(proxy, cancellationToken);
        }
    }

    public async Task BlockAsync(Guid proxyId, CancellationToken cancellationToken = default)
    {
        var proxy = await GetByIdAsync(proxyId, cancellationToken);
        if (proxy != null)
        {
            proxy.Block();
            await UpdateAsync(proxy, cancellationToken);
        }
    }

    public async Task SetFollowerAsync(Guid proxyId, CancellationToken cancellationToken = default)
    {
        var proxy = await GetByIdAsync(proxyId, cancellationToken);
        if (proxy != null)
        {
            proxy.SetAsFollower();
            await UpdateAsync(proxy, cancellationToken);
        }
    }

    /// <summary>
    /// The count runs in the database, so no rows are loaded.
    /// </summary>
    public async Task<int> CountByAgentIdAsync(Guid agentId, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<ProxyAgent>()
            .CountAsync(p => p.AgentId == agentId, cancellationToken);
    }

    /// <summary>
    /// There is no ordering, so if one agent has several proxies with the same conversation id,
    /// which one is returned is not fixed.
    /// </summary>
    public async Task<ProxyAgent?> GetByConversationIdAsync(Guid agentId, Guid conversationId, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<ProxyAgent>()
            .FirstOrDefaultAsync(p => p.AgentId == agentId && p.ConversationId == conversationId, cancellationToken);
    }

    /// <summary>
    /// A proxy with a null NextRetryAt is skipped. The value of now is read once for all rows, and
    /// the earliest-due proxies come first, up to batchSize.
    /// </summary>
    public async Task<IReadOnlyList<ProxyAgent>> GetPendingInviteDeliveriesAsync(int batchSize, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        var now = DateTime.UtcNow;
        return await context.Set<ProxyAgent>()
            .Where(p => p.Status == ProxyStatus.Invited &&
                        p.WasDelayed &&
                        p.NextRetryAt != null &&
                        p.NextRetryAt <= now)
            .OrderBy(p => p.NextRetryAt)
            .Take(batchSize)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// NextRetryAt is not checked here, so delayed invites for this AgentUrl are returned whether
    /// they are due or not, oldest created first.
    /// </summary>
    public async Task<IReadOnlyList<ProxyAgent>> GetPendingInviteDeliveriesByTargetUrlAsync(string targetUrl, int batchSize, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<ProxyAgent>()
            .Where(p => p.AgentUrl == targetUrl &&
                        p.Status == ProxyStatus.Invited &&
                        p.WasDelayed)
            .OrderBy(p => p.CreatedAt)
            .Take(batchSize)
            .ToListAsync(cancellationToken);
    }
}

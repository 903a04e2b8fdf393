/*
 * Checks that UpdateDeliveryStateAsync persists only the retry and delivery fields, and that
 * Reject, Block and SetFollower each move one link to their status. Listing, status filter, paging
 * and target lookup then read those changes back. The second test pins the invite sweeps to
 * delayed Invited links: due ones for the global sweep, all of them for one target URL.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Shared.Enums;

namespace PelmeTro.Infrastructure.Tests;

public class ProxyRepositoryTests
{
    [Fact]
    public async Task StateChanges_WriteDeliveryFieldsOnlyAndPersistTransitions()
    {
        await using var host = await TestHost.CreateAsync();
        var agent = TestHost.NewAgent("Alice");
        await host.Get<IAgentRepository>().AddAsync(agent);
        var proxies = host.Get<IProxyRepository>();
        var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // CreatedAt steps back an hour per link, so p0 is the newest and p3 the oldest.
        var links = Enumerable.Range(0, 4)
            .Select(i => new ProxyAgent { AgentId = agent.Id, AgentUrl = $"https://p{i}.example/", CreatedAt = start.AddHours(-i) })
            .ToList();
        foreach (var link in links) await proxies.AddAsync(link);

        var delivery = links[0];
        // Status is changed on the object too, but the stored row below keeps Invited, so the
        // delivery update does not write Status.
        delivery.Status = ProxyStatus.Blocked;
        (delivery.NextRetryAt, delivery.RetryCount, delivery.LastDeliveryAttempt) = (start.AddDays(1), 3, start);
        (delivery.WasDelayed, delivery.ErrorMessage, delivery.TargetProxyId) = (true, "timeout", Guid.NewGuid());
        await proxies.UpdateDeliveryStateAsync(delivery);
        await proxies.RejectAsync(links[1].Id);
        await proxies.BlockAsync(links[2].Id);
        await proxies.SetFollowerAsync(links[3].Id);

        var stored = await proxies.GetByIdAsync(delivery.Id);
        Assert.Equal((ProxyStatus.Invited, delivery.NextRetryAt, 3, delivery.LastDeliveryAttempt),
            (stored!.Status, stored.NextRetryAt, stored.RetryCount, stored.LastDeliveryAttempt));
        Assert.Equal((true, "timeout", delivery.TargetProxyId), (stored.WasDelayed, stored.ErrorMessage, stored.TargetProxyId));
        // Listing is oldest created first (p3, p2, p1, p0), so the statuses read Follower,
        // Blocked, Rejected, Invited.
        Assert.Equal([ProxyStatus.Follower, ProxyStatus.Blocked, ProxyStatus.Rejected, ProxyStatus.Invited],
            (await proxies.GetByAgentIdAsync(agent.Id)).Select(p => p.Status));
        Assert.Equal(links[2].Id, Assert.Single(await proxies.GetByStatusAsync(agent.Id, ProxyStatus.Blocked)).Id);
        // In that order, arguments 1 and 1 return p2, so they skip one link and take one.
        Assert.Equal(links[2].Id, Assert.Single(await proxies.GetByAgentIdAsync(agent.Id, 1, 1)).Id);
        Assert.Equal(links[3].Id, (await proxies.GetByAgentAndTargetAsync(agent.Id, "https://p3.example/"))?.Id);
    }

    [Fact]
    public async Task PendingInviteSweeps_TakeOnlyDelayedInvitesDueOrByTarget()
    {
        await using var host = await TestHost.CreateAsync();
        var agent = TestHost.NewAgent("Alice");
        await host.Get<IAgentRepository>().AddAsync(agent);
        var proxies = host.Get<IProxyRepository>();
        var now = DateTime.UtcNow;
        const string target = "https://bob.example/";
        ProxyAgent Link(string url, ProxyStatus status, bool delayed, DateTime? nextRetryAt, int createdHoursAgo) => new()
        {
            AgentId = agent.Id, AgentUrl = url, Status = status, WasDelayed = delayed,
            NextRetryAt = nextRetryAt, CreatedAt = now.AddHours(-createdHoursAgo)
        };
        var dueLater = Link(target, ProxyStatus.Invited, true, now.AddMinutes(-1), 9);
        var dueFirst = Link(target, ProxyStatus.Invited, true, now.AddMinutes(-2), 8);
        var notYetDue = Link(target, ProxyStatus.Invited, true, now.AddHours(1), 7);
        var noRetryTime = Link(target, ProxyStatus.Invited, true, null, 6);
        foreach (var link in new[]
                 {
                     dueLater, dueFirst, notYetDue, noRetryTime,
                     Link(target, ProxyStatus.Invited, false, now.AddMinutes(-3), 5),
                     Link(target, ProxyStatus.Rejected, true, now.AddMinutes(-3), 4),
                     Link("https://carol.example/", ProxyStatus.Invited, true, now.AddHours(1), 3)
                 })
            await proxies.AddAsync(link);

        // Only delayed Invited links whose NextRetryAt has passed come back, earliest retry first.
        // The non-delayed, rejected, future and null-retry links are skipped.
        Assert.Equal([dueFirst.Id, dueLater.Id], (await proxies.GetPendingInviteDeliveriesAsync(10)).Select(p => p.Id));
        // For one target, every delayed Invited link comes back whatever its retry time, oldest
        // created first (9, 8, 7, 6 hours ago).
        Assert.Equal([dueLater.Id, dueFirst.Id, notYetDue.Id, noRetryTime.Id],
            (await proxies.GetPendingInviteDeliveriesByTargetUrlAsync(target, 10)).Select(p => p.Id));
    }
}

/*
 * Covers the mailbox repository on a seeded SQLite file: a paged inbox newest first, read marking
 * that keeps the first timestamp, unread counts scoped to one agent, deletion by age, and three
 * delivery queries. Those queries pick messages by direction, delivery status, retry time and
 * target URL.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Shared.Enums;

namespace PelmeTro.Infrastructure.Tests;

public class MessageRepositoryTests
{
    private static readonly DateTime Start = new(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task Inbox_PagesNewestFirstAndTracksReadState()
    {
        await using var host = await TestHost.CreateAsync();
        var (alice, bob) = (TestHost.NewAgent("Alice"), TestHost.NewAgent("Bob"));
        await host.Get<IAgentRepository>().AddAsync(alice);
        await host.Get<IAgentRepository>().AddAsync(bob);
        var messages = host.Get<IMessageRepository>();
        var inbox = Enumerable.Range(0, 4)
            .Select(i => new MailboxMessage { AgentId = alice.Id, Content = $"m{i}", SentAt = Start.AddHours(i) })
            .ToList();
        // Bob's message has default fields and is there only to prove that unread counts and
        // mark-all stay per agent.
        foreach (var message in inbox.Append(new MailboxMessage { AgentId = bob.Id })) await messages.AddAsync(message);

        // Newest first is m3, m2, m1, m0; the expected m2, m1 shows the arguments skip one message
        // and take two.
        Assert.Equal(["m2", "m1"], (await messages.GetByAgentIdAsync(alice.Id, 1, 2)).Select(m => m.Content));

        await messages.MarkAsReadAsync(inbox[0].Id);
        var firstReadAt = (await messages.GetByIdAsync(inbox[0].Id))!.ReadAt;
        // The pause makes a second timestamp measurably different if a repeat mark overwrote
        // ReadAt.
        await Task.Delay(20);
        await messages.MarkAsReadAsync(inbox[0].Id);
        Assert.NotNull(firstReadAt);
        Assert.Equal(firstReadAt, (await messages.GetByIdAsync(inbox[0].Id))!.ReadAt);
        // Only m0 is read, leaving three of Alice's four messages unread.
        Assert.Equal(3, await messages.CountUnreadAsync(alice.Id));

        await messages.MarkAllAsReadAsync(alice.Id);
        Assert.Equal(0, await messages.CountUnreadAsync(alice.Id));
        // Bob's message is untouched by Alice's mark-all and stays unread.
        Assert.Equal(1, await messages.CountUnreadAsync(bob.Id));
    }

    [Fact]
    public async Task DeleteOld_KeepsAMessageSentExactlyAtTheCutoff()
    {
        await using var host = await TestHost.CreateAsync();
        var agent = TestHost.NewAgent("Alice");
        await host.Get<IAgentRepository>().AddAsync(agent);
        var messages = host.Get<IMessageRepository>();
        foreach (var hours in new[] { -1, 0, 1 })
            await messages.AddAsync(new MailboxMessage { AgentId = agent.Id, Content = $"{hours}", SentAt = Start.AddHours(hours) });

        // The cutoff equals Start, so the -1 hour message is removed while the one sent exactly at
        // Start stays: deletion takes only strictly older messages.
        await messages.DeleteOldAsync(Start);

        Assert.Equal(["1", "0"], (await messages.GetByAgentIdAsync(agent.Id)).Select(m => m.Content));
    }

    [Fact]
    public async Task DeliveryQueries_SelectByDirectionStatusAndTime()
    {
        await using var host = await TestHost.CreateAsync();
        var agent = TestHost.NewAgent("Alice");
        await host.Get<IAgentRepository>().AddAsync(agent);
        var messages = host.Get<IMessageRepository>();
        // Retry times are set from the real clock because the due query takes only a limit and so
        // judges due-ness against the current time itself.
        var now = DateTime.UtcNow;
        const string target = "https://bob.example/";
        MailboxMessage Message(string content, MessageDirection direction, MessageDeliveryStatus status,
            DateTime sentAt, DateTime? nextRetryAt = null, string url = target) => new()
        {
            AgentId = agent.Id, Content = content, Direction = direction, DeliveryStatus = status,
            SentAt = sentAt, NextRetryAt = nextRetryAt, PartnerAgentUrl = url
        };
        const MessageDirection Out = MessageDirection.Outgoing;
        foreach (var message in new[]
                 {
                     Message("dueLater", Out, MessageDeliveryStatus.Pending, Start.AddHours(1), now.AddMinutes(-1)),
                     Message("dueFirst", Out, MessageDeliveryStatus.Pending, Start.AddHours(2), now.AddMinutes(-2)),
                     Message("notYetDue", Out, MessageDeliveryStatus.Pending, Start.AddHours(3), now.AddHours(1)),
                     Message("noRetryTime", Out, MessageDeliveryStatus.Pending, Start.AddHours(4)),
                     Message("otherTarget", Out, MessageDeliveryStatus.Pending, Start, now.AddHours(1), "https://carol.example/"),
                     Message("incoming", MessageDirection.Incoming, MessageDeliveryStatus.Pending, Start, now.AddMinutes(-3)),
                     Message("incomingDelivered", MessageDirection.Incoming, MessageDeliveryStatus.Delivered, Start.AddHours(5)),
                     Message("deliveredAtSince", Out, MessageDeliveryStatus.Delivered, Start, now.AddMinutes(-3)),
                     Message("failedAfter", Out, MessageDeliveryStatus.Failed, Start.AddHours(6)),
                     Message("deliveredBefore", Out, MessageDeliveryStatus.Delivered, Start.AddHours(-1))
                 })
            await messages.AddAsync(message);

        // Only outgoing Pending messages whose NextRetryAt has passed are due, earliest retry
        // first: dueFirst (two minutes ago) precedes dueLater (one minute ago). Future or missing
        // retry times, incoming and delivered messages are left out.
        Assert.Equal(["dueFirst", "dueLater"], (await messages.GetPendingForDeliveryAsync(10)).Select(m => m.Content));
        // Outgoing Delivered or Failed messages sent at or after Start come back newest first:
        // failedAfter (+6h), then deliveredAtSince at exactly Start, which shows the bound is
        // inclusive. deliveredBefore and the incoming delivered message are excluded.
        Assert.Equal(["failedAfter", "deliveredAtSince"],
            (await messages.GetRecentDeliveredOrFailedAsync(agent.Id, Start)).Select(m => m.Content));
        // For one target URL, every outgoing Pending message comes back whatever its retry time,
        // oldest sent first (+1h to +4h). otherTarget and the incoming message drop out.
        Assert.Equal(["dueLater", "dueFirst", "notYetDue", "noRetryTime"],
            (await messages.GetPendingByTargetUrlAsync(target, 10)).Select(m => m.Content));
    }
}

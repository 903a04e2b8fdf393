/*
 * Checks that DbUsageCalculator.SumAgentBytesAsync adds up the lengths of an agent's stored text
 * across its messages, proxies, file metadata and owned rooms. The total also includes the
 * messages and participants of those rooms.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Infrastructure.Data;

namespace PelmeTro.Infrastructure.Tests;

public class DbUsageCalculatorTests
{
    [Fact]
    public async Task SumAgentBytes_CountsTheAgentsDataAndOnlyTheRoomsItOwns()
    {
        await using var host = await TestHost.CreateAsync();
        var (alice, bob) = (TestHost.NewAgent("Alice"), TestHost.NewAgent("Bob"));
        await host.Get<IAgentRepository>().AddAsync(alice);
        await host.Get<IAgentRepository>().AddAsync(bob);
        // 5 + 2 + 10 + 3 = 20
        await host.Get<IMessageRepository>().AddAsync(new MailboxMessage
        {
            AgentId = alice.Id, Content = "hello", PayloadJson = "{}", PartnerAgentUrl = "https://b/", PartnerAgentName = "Bob"
        });
        // 10 + 2 + 2 + 2 + 2 + 3 = 21
        await host.Get<IProxyRepository>().AddAsync(new ProxyAgent { AgentId = alice.Id, AgentUrl = "https://b/", ErrorMessage = "err" });
        // 5 + 10 + 8 = 23
        await host.Get<IFileRepository>().AddAsync(new FileMetadata
        {
            OwnerAgentId = alice.Id, Name = "a.txt", ContentType = "text/plain", Path = "/f/a.txt"
        });
        var rooms = host.Get<IRoomRepository>();
        // 6 + 10 = 16, with a message of 3 + 10 + 5 = 18 and a participant of 10 + 5 + 6 = 21
        var owned = new Room { Name = "Lounge", OwnerAgentId = alice.Id, OwnerAgentUrl = "https://a/" };
        // Bob owns the second room, which gets the same message and participant as the first, so
        // only ownership decides what is counted.
        var foreign = new Room { Name = "Other", OwnerAgentId = bob.Id, OwnerAgentUrl = "https://b/" };
        await rooms.AddAsync(owned);
        await rooms.AddAsync(foreign);
        // Room messages and participants are added straight through a context, because the
        // repositories used here cover only rooms.
        await using var db = host.CreateContext();
        foreach (var room in new[] { owned, foreign })
        {
            db.RoomMessages.Add(new RoomMessage { RoomId = room.Id, Content = "hey", FromAgentUrl = "https://c/", FromAgentName = "Carol" });
            db.RoomParticipants.Add(new RoomParticipant { RoomId = room.Id, AgentUrl = "https://c/", Name = "Carol", Role = "member" });
        }
        await db.SaveChangesAsync();

        // The expected total is 20 + 21 + 23 + 16 + 18 + 21 = 119. No term covers Alice's own
        // agent row, or Bob's room and its rows.
        Assert.Equal(20 + 21 + 23 + 16 + 18 + 21, await DbUsageCalculator.SumAgentBytesAsync(db, alice.Id));
    }
}

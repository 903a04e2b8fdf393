/*
 * Tests IAgentRepository against a host built by TestHost. The tests cover URL lookups that treat
 * equivalent URL forms as one, name search and type filtering, and loads that include proxies and
 * messages. They also check that deleting an agent removes its related data.
 */
using PelmeTro.Contracts;
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;

namespace PelmeTro.Infrastructure.Tests;

public class AgentRepositoryTests
{
    [Fact]
    public async Task GetByUrl_MatchesEquivalentFormsBothWaysButNotAnotherPort()
    {
        await using var host = await TestHost.CreateAsync();
        var agents = host.Get<IAgentRepository>();
        var alice = TestHost.NewAgent("Alice", "https://alice.example/");
        // Carol is stored with the default port written out and Bob8080 with a non-default port,
        // so matching is checked in both directions and by port.
        var carol = TestHost.NewAgent("Carol", "https://carol.example:443/");
        var bob = TestHost.NewAgent("Bob", "http://bob.example/agent");
        var bob8080 = TestHost.NewAgent("Bob8080", "http://bob.example:8080/agent");
        foreach (var agent in new[] { alice, carol, bob, bob8080 }) await agents.AddAsync(agent);

        Assert.Equal(alice.Id, (await agents.GetByUrlAsync("https://alice.example"))?.Id);
        Assert.Equal(alice.Id, (await agents.GetByUrlAsync("https://alice.example:443/"))?.Id);
        Assert.True(await agents.ExistsByUrlAsync("https://alice.example"));
        Assert.Equal(carol.Id, (await agents.GetByUrlAsync("https://carol.example"))?.Id);
        Assert.Equal(bob8080.Id, (await agents.GetByUrlAsync("http://bob.example:8080/agent"))?.Id);
        // Port 9090 matches neither Bob, because it differs from both 8080 and the default port.
        Assert.False(await agents.ExistsByUrlAsync("http://bob.example:9090/agent"));
    }

    [Fact]
    public async Task SearchByNameAndGetByType_TreatWildcardsLiterallyAndFilterByType()
    {
        await using var host = await TestHost.CreateAsync();
        var agents = host.Get<IAgentRepository>();
        // If "%" and "_" acted as LIKE wildcards, "0%" would also match "1000 real" and "_" would
        // match every name, so each expected result lists a single name.
        foreach (var name in new[] { "100% real", "1000 real", "a_b", "axb" })
            await agents.AddAsync(TestHost.NewAgent(name, $"https://{Guid.NewGuid():N}.example/"));
        // Zed is added before Ann, so the expected order Ann, Zed means the results are sorted by
        // name, not by insertion.
        await agents.AddAsync(TestHost.NewAgent("Zed", type: "Worker"));
        await agents.AddAsync(TestHost.NewAgent("Ann", type: "Worker"));

        Assert.Equal(["100% real"], (await agents.SearchByNameAsync("0%")).Select(a => a.Name));
        Assert.Equal(["a_b"], (await agents.SearchByNameAsync("_")).Select(a => a.Name));
        Assert.Equal(["Ann", "Zed"], (await agents.GetByTypeAsync(new PrincipalType("Worker"))).Select(a => a.Name));
    }

    [Fact]
    public async Task RelatedData_LoadsProxiesPagedMessagesAndExportAndDeletesWithTheAgent()
    {
        await using var host = await TestHost.CreateAsync();
        var agents = host.Get<IAgentRepository>();
        var proxies = host.Get<IProxyRepository>();
        var messages = host.Get<IMessageRepository>();
        var agent = TestHost.NewAgent("Alice");
        (agent.WebsiteUrl, agent.Ddo) = ("https://alice.example/site", new DdoModel { Did = agent.Did });
        await agents.AddAsync(agent);
        await proxies.AddAsync(new ProxyAgent { AgentId = agent.Id, AgentUrl = "https://bob.example/" });
        var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        for (var i = 0; i < 4; i++)
            await messages.AddAsync(new MailboxMessage { AgentId = agent.Id, Content = $"m{i}", SentAt = start.AddHours(i) });

        Assert.Single((await agents.GetWithProxiesAsync(agent.Id))!.Proxies);
        var paged = (await agents.GetWithMessagesAsync(agent.Id, skip: 1, take: 2))!;
        // The messages are one hour apart, so newest first is m3, m2, m1, m0; skip 1 and take 2
        // leave m2 then m1.
        Assert.Equal(["m2", "m1"], paged.Messages.Select(m => m.Content));
        Assert.Equal((agent.WebsiteUrl, agent.DdoJson), (paged.WebsiteUrl, paged.DdoJson));
        var export = await agents.GetExportDataAsync(agent.Id);
        // The export load is not paged: it returns the one proxy and all four messages.
        Assert.Equal((1, 4), (export!.Proxies.Count, export.Messages.Count));

        // The two checks below confirm that deleting the agent also removed its proxy and its
        // messages.
        await agents.DeleteAsync(agent);

        Assert.Equal(0, await proxies.CountByAgentIdAsync(agent.Id));
        Assert.Empty(await messages.GetByAgentIdAsync(agent.Id));
    }
}

/*
 * Checks that IDataStore adds an entity on the first save and updates it on a second save of the
 * same object. It also checks that proxies and messages are found through the owning agent's DID.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;

namespace PelmeTro.Infrastructure.Tests;

public class AutonomousDataStoreTests
{
    [Fact]
    public async Task DataStore_SavesAndLoadsByDidAndUpdatesTheSameId()
    {
        await using var host = await TestHost.CreateAsync();
        var store = host.Get<IDataStore>();
        var agent = TestHost.NewAgent("Alice");
        await store.SaveAgentAsync(agent);
        var proxy = new ProxyAgent { AgentId = agent.Id, AgentUrl = "https://bob.example/" };
        await store.SaveProxyAsync(proxy);
        var message = new MailboxMessage { AgentId = agent.Id, Content = "hi" };
        await store.SaveMessageAsync(message);

        agent.Name = "Alice 2";
        // The second save must update rather than insert; GetAllAsync below expects a single row
        // that has the new name.
        await store.SaveAgentAsync(agent);
        proxy.AgentUrl = "https://carol.example/";
        await store.SaveProxyAsync(proxy);
        message.Content = "edited";
        await store.SaveMessageAsync(message);

        Assert.Equal("Alice 2", Assert.Single(await host.Get<IAgentRepository>().GetAllAsync()).Name);
        Assert.Equal(agent.Id, (await store.LoadAgentAsync(agent.Did))?.Id);
        // Proxies and messages carry only AgentId; they are found through the agent whose Did
        // matches.
        Assert.Equal("https://carol.example/", Assert.Single(await store.LoadProxiesAsync(agent.Did)).AgentUrl);
        Assert.Equal("edited", Assert.Single(await store.LoadMessagesAsync(agent.Did)).Content);

        // An unknown DID gives null for the agent and empty lists, not exceptions.
        Assert.Null(await store.LoadAgentAsync("did:test:unknown"));
        Assert.Empty(await store.LoadProxiesAsync("did:test:unknown"));
        Assert.Empty(await store.LoadMessagesAsync("did:test:unknown"));
    }
}

using PelmeTro.Domain.Entities;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Storage of an agent, its proxies and its messages, addressed by the agent's DID.
/// </summary>
public interface IDataStore
{
    /// <summary>Loads the agent with the DID, or null.</summary>
    Task<Agent?> LoadAgentAsync(string did, CancellationToken cancellationToken = default);

    /// <summary>Adds the agent, or updates it when its Id is stored.</summary>
    Task SaveAgentAsync(Agent agent, CancellationToken cancellationToken = default);

    /// <summary>Loads the proxies of the agent with the DID.</summary>
    Task<IReadOnlyList<ProxyAgent>> LoadProxiesAsync(string did, CancellationToken cancellationToken = default);

    /// <summary>Adds the proxy, or updates it when its Id is stored.</summary>
    Task SaveProxyAsync(ProxyAgent proxy, CancellationToken cancellationToken = default);

    /// <summary>Loads the messages of the agent with the DID.</summary>
    Task<IReadOnlyList<MailboxMessage>> LoadMessagesAsync(string did, CancellationToken cancellationToken = default);

    /// <summary>Adds the message, or updates it when its Id is stored.</summary>
    Task SaveMessageAsync(MailboxMessage message, CancellationToken cancellationToken = default);
}

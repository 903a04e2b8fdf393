/*
 * Implements IDataStore by passing every call to one of three repositories, with no state of its
 * own. Load methods take a DID. The agent repository resolves it, and proxies or messages are then
 * fetched by that agent's Id, so an unknown DID yields null or an empty list. Save methods upsert
 * by Id: they read first, then add or update.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;

namespace PelmeTro.Infrastructure.Adapters;

/// <summary>
/// <see cref="IDataStore"/>: адаптер-фасад над репозиториями
/// агента/прокси/сообщений (<see cref="IAgentRepository"/>/
/// <see cref="IProxyRepository"/>/<see cref="IMessageRepository"/>).
/// </summary>
public sealed class AutonomousDataStore : IDataStore
{
    private readonly IAgentRepository _agents;
    private readonly IProxyRepository _proxies;
    private readonly IMessageRepository _messages;

    /// <summary>
    /// Keeps the injected repositories as given. Nothing is cached, so each call reaches the
    /// repositories directly.
    /// </summary>
    public AutonomousDataStore(IAgentRepository agents, IProxyRepository proxies, IMessageRepository messages)
    {
        _agents = agents;
        _proxies = proxies;
        _messages = messages;
    }

    /// <inheritdoc/>
    public Task<Agent?> LoadAgentAsync(string did, CancellationToken cancellationToken = default)
        => _agents.GetByDidAsync(did, cancellationToken);

    /// <inheritdoc/>
    /// <remarks>
    /// Upsert по идентификатору: есть — обновить, нет — добавить.
    /// </remarks>
    public async Task SaveAgentAsync(Agent agent, CancellationToken cancellationToken = default)
    {
        // Two repository calls: a lookup by Id decides between add and update, so a new Id is
        // inserted and a known Id is overwritten. The agent must be non-null, since its Id is read
        // before anything else.
        var existing = await _agents.GetByIdAsync(agent.Id, cancellationToken);
        if (existing is null)
            await _agents.AddAsync(agent, cancellationToken);
        else
            await _agents.UpdateAsync(agent, cancellationToken);
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Агент по DID — через <see cref="IAgentRepository.GetByDidAsync"/>,
    /// его прокси — через <see cref="IProxyRepository.GetByAgentIdAsync"/>.
    /// Страница репозитория фиксирована (первые 100 записей).
    /// </remarks>
    public async Task<IReadOnlyList<ProxyAgent>> LoadProxiesAsync(string did, CancellationToken cancellationToken = default)
    {
        // For an unknown DID this returns the shared empty array without querying proxies. The 0
        // and 100 page arguments are fixed, so no caller can reach records outside that page.
        var agent = await _agents.GetByDidAsync(did, cancellationToken);
        return agent is null
            ? Array.Empty<ProxyAgent>()
            : await _proxies.GetByAgentIdAsync(agent.Id, 0, 100, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task SaveProxyAsync(ProxyAgent proxy, CancellationToken cancellationToken = default)
    {
        // The same Id-based lookup-then-add-or-update as SaveAgentAsync, against the proxy
        // repository.
        var existing = await _proxies.GetByIdAsync(proxy.Id, cancellationToken);
        if (existing is null)
            await _proxies.AddAsync(proxy, cancellationToken);
        else
            await _proxies.UpdateAsync(proxy, cancellationToken);
    }

    /// <inheritdoc/>
    /// <remarks>
    /// Сообщения агента — <see cref="IMessageRepository.GetByAgentIdAsync"/>
    /// (первые 100 записей).
    /// </remarks>
    public async Task<IReadOnlyList<MailboxMessage>> LoadMessagesAsync(string did, CancellationToken cancellationToken = default)
    {
        // Mirrors LoadProxiesAsync: the DID is resolved to an agent Id, and messages are then
        // queried by that Id.
        var agent = await _agents.GetByDidAsync(did, cancellationToken);
        return agent is null
            ? Array.Empty<MailboxMessage>()
            : await _messages.GetByAgentIdAsync(agent.Id, 0, 100, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task SaveMessageAsync(MailboxMessage message, CancellationToken cancellationToken = default)
    {
        // The same upsert pattern as the other Save methods, here for messages.
        var existing = await _messages.GetByIdAsync(message.Id, cancellationToken);
        if (existing is null)
            await _messages.AddAsync(message, cancellationToken);
        else
            await _messages.UpdateAsync(message, cancellationToken);
    }
}

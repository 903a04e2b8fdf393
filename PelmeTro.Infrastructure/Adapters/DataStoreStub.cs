/*
 * Satisfies IDataStore with members that each fail with a NotSupportedException naming the member
 * called. Resolving this type lets code compile and start, but any storage call stops at once.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;

namespace PelmeTro.Infrastructure.Adapters;

/// <summary>
/// Временная заглушка <see cref="IDataStore"/>.
/// Существующее хранение агента/прокси/сообщений — это репозитории,
/// а не файловый JSON.
/// </summary>
public sealed class DataStoreStub : IDataStore
{
    /// <summary>
    /// Builds the exception but does not throw it; each member throws it. Passing nameof makes the
    /// message read IDataStore.&lt;member&gt; and keeps it correct after renames.
    /// </summary>
    private static NotSupportedException NotReady(string member) => new(
        $"IDataStore.{member}: адаптер хранилища ещё не реализован. " +
        "Автономный режим продолжает использовать существующие репозитории.");

    /// <summary>
    /// This is an expression-bodied throw in a non-async method, so the exception is raised at call
    /// time rather than stored in a returned Task. Even an un-awaited call throws.
    /// </summary>
    public Task<Agent?> LoadAgentAsync(string did, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(LoadAgentAsync));

    public Task SaveAgentAsync(Agent agent, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(SaveAgentAsync));

    public Task<IReadOnlyList<ProxyAgent>> LoadProxiesAsync(string did, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(LoadProxiesAsync));

    public Task SaveProxyAsync(ProxyAgent proxy, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(SaveProxyAsync));

    public Task<IReadOnlyList<MailboxMessage>> LoadMessagesAsync(string did, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(LoadMessagesAsync));

    public Task SaveMessageAsync(MailboxMessage message, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(SaveMessageAsync));
}

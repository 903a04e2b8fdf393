using PelmeTro.Contracts;
using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Infrastructure.Adapters;

/// <summary>
/// Временная заглушка <see cref="IDidRegistry"/>. Любой вызов сообщает,
/// что адаптер реестра DID не реализован.
/// </summary>
public sealed class DidRegistryStub : IDidRegistry
{
    /// <summary>
    /// Returns a new exception for each call so that every member reports its own name in the
    /// message.
    /// </summary>
    private static NotSupportedException NotReady(string member) => new(
        $"IDidRegistry.{member}: адаптер реестра DID ещё не реализован. " +
        "Публикация DDO появится вместе с реестром/хабом.");

    /// <summary>
    /// Both members throw NotSupportedException; nothing is published or read, so a missing DDO
    /// never shows up as null here.
    /// </summary>
    public Task PublishDdoAsync(DdoModel ddo, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(PublishDdoAsync));

    public Task<DdoModel?> GetDdoAsync(string did, CancellationToken cancellationToken = default)
        => throw NotReady(nameof(GetDdoAsync));
}

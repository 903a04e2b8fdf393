using PelmeTro.Contracts;
using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Infrastructure.Adapters;

/// <summary>
/// <see cref="IDidRegistry"/> для автономного узла: адаптер-фасад
/// над <see cref="IAgentRepository"/>. «Реестр» — это публикация/чтение DDO
/// у объекта <c>Agent.Ddo</c> локального агента.
/// </summary>
public sealed class LocalDidRegistry : IDidRegistry
{
    private readonly IAgentRepository _agents;
    private readonly ICryptoService _crypto;

    public LocalDidRegistry(IAgentRepository agents, ICryptoService crypto)
    {
        _agents = agents;
        _crypto = crypto;
    }

    /// <inheritdoc/>
    /// <remarks>
    /// «Публикация» = локальная запись DDO (и переподпись своим ключом, если
    /// ключ есть в Agent).
    /// </remarks>
    public async Task PublishDdoAsync(DdoModel ddo, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ddo);
        // An unknown DID throws rather than creating an agent, so publishing requires the agent
        // record to exist already.
        var agent = await _agents.GetByDidAsync(ddo.Did, cancellationToken)
            ?? throw new InvalidOperationException($"LocalDidRegistry: не найден локальный агент с DID '{ddo.Did}' — публиковать нечего.");

        // Signs only when a key string is stored and is not the literal marker "ENCRYPTED";
        // otherwise the DDO is stored exactly as passed in.
        if (!string.IsNullOrWhiteSpace(agent.PrivateKeyEncrypted)
            && agent.PrivateKeyEncrypted != "ENCRYPTED")
        {
            // Ключи на узле есть — подписываем своим ключом.
            _crypto.SignDdo(ddo, agent.PrivateKeyEncrypted);
        }

        // Status is reset to Pending on every publish, whatever the caller set, and the passed
        // object itself becomes Agent.Ddo.
        ddo.Status = DdoStatus.Pending;
        agent.Ddo = ddo;
        await _agents.UpdateAsync(agent, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<DdoModel?> GetDdoAsync(string did, CancellationToken cancellationToken = default)
        => (await _agents.GetByDidAsync(did, cancellationToken))?.Ddo;
}

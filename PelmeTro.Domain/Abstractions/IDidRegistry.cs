using PelmeTro.Contracts;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Publishes and reads the DID documents of agents.
/// </summary>
public interface IDidRegistry
{
    /// <summary>Publishes the document of the agent it names.</summary>
    Task PublishDdoAsync(DdoModel ddo, CancellationToken cancellationToken = default);

    /// <summary>Reads the published document for the DID, or null.</summary>
    Task<DdoModel?> GetDdoAsync(string did, CancellationToken cancellationToken = default);
}

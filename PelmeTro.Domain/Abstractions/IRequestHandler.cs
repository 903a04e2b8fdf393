using PelmeTro.Domain.Models;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Handles requests that arrive for an agent.
/// </summary>
public interface IRequestHandler
{
    /// <summary>Handles the request and gives its result.</summary>
    Task<AgentRequestResult> HandleRequestAsync(IncomingRequest request, CancellationToken cancellationToken = default);
}

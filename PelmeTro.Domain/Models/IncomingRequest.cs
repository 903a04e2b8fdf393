namespace PelmeTro.Domain.Models;

/// <summary>
/// A request that arrived for an agent.
/// </summary>
public class IncomingRequest
{
}

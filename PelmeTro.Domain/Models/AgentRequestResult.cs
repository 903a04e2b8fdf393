namespace PelmeTro.Domain.Models;

/// <summary>
/// The result of handling an incoming request.
/// </summary>
public class AgentRequestResult
{
}

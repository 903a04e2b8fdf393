namespace PelmeTro.Domain.Models;

/// <summary>
/// A notification addressed to an agent.
/// </summary>
public class AgentNotification
{
}

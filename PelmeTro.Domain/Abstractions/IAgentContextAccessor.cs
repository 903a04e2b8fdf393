namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Gives the agent that the current operation acts for.
/// </summary>
public interface IAgentContextAccessor
{
}

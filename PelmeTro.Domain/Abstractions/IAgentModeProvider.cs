namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Gives the mode the agent runs in.
/// </summary>
public interface IAgentModeProvider
{
}

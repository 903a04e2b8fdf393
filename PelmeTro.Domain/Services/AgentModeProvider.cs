using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Domain.Services;

/// <summary>
/// Default <see cref="IAgentModeProvider"/>.
/// </summary>
public class AgentModeProvider : IAgentModeProvider
{
}

using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Domain.Services;

/// <summary>
/// Default <see cref="IAgentContextAccessor"/>.
/// </summary>
public class AgentContextAccessor : IAgentContextAccessor
{
}

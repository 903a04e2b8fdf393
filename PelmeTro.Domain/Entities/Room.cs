namespace PelmeTro.Domain.Entities;

/// <summary>
/// A chat room owned by an agent.
/// </summary>
public class Room
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public Guid OwnerAgentId { get; set; }

    public string OwnerAgentUrl { get; set; } = string.Empty;
}

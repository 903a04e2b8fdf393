namespace PelmeTro.Domain.Entities;

/// <summary>
/// An agent taking part in a room, with its role there.
/// </summary>
public class RoomParticipant
{
    public Guid Id { get; set; }

    public Guid RoomId { get; set; }

    public string AgentUrl { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Role { get; set; } = string.Empty;
}

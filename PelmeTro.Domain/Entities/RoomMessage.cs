namespace PelmeTro.Domain.Entities;

/// <summary>
/// A message posted in a room.
/// </summary>
public class RoomMessage
{
    public Guid Id { get; set; }

    public Guid RoomId { get; set; }

    public string Content { get; set; } = string.Empty;

    public string FromAgentUrl { get; set; } = string.Empty;

    public string FromAgentName { get; set; } = string.Empty;
}

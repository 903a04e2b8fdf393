using PelmeTro.Shared.Enums;

namespace PelmeTro.Domain.Entities;

/// <summary>
/// Metadata of a file stored for an agent, optionally attached to a message.
/// </summary>
public class FileMetadata
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string ContentType { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public DateTime UploadedAt { get; set; } = DateTime.UtcNow;

    public Guid? MessageId { get; set; }

    public FileType FileType { get; set; }

    public Guid OwnerAgentId { get; set; }
}

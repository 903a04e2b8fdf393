using PelmeTro.Shared.Enums;

namespace PelmeTro.Domain.Entities;

/// <summary>
/// A message in an agent's mailbox, received from or sent to a partner agent.
/// </summary>
public class MailboxMessage
{
    public Guid Id { get; set; }

    public Guid AgentId { get; set; }

    public Agent? Owner { get; set; }

    public Guid? ProxyId { get; set; }

    /// <summary>Message type name, such as "text", "command" or "geoUpdate".</summary>
    public string Type { get; set; } = "text";

    public string Content { get; set; } = string.Empty;

    public string? PayloadJson { get; set; }

    public string? Signature { get; set; }

    public string PartnerAgentUrl { get; set; } = string.Empty;

    public string PartnerAgentName { get; set; } = string.Empty;

    public MessageDirection Direction { get; set; }

    public DateTime SentAt { get; set; } = DateTime.UtcNow;

    public bool IsRead { get; set; }

    public DateTime? ReadAt { get; set; }

    public MessageDeliveryStatus DeliveryStatus { get; set; }

    public DateTime? NextRetryAt { get; set; }
}

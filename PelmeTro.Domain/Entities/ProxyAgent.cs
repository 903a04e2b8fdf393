using PelmeTro.Shared.Enums;

namespace PelmeTro.Domain.Entities;

/// <summary>
/// An agent's link to another agent, with the state of its invite delivery.
/// </summary>
public class ProxyAgent
{
    public Guid Id { get; set; }

    public Guid AgentId { get; set; }

    public Agent? Owner { get; set; }

    public string AgentUrl { get; set; } = string.Empty;

    public ProxyStatus Status { get; set; } = ProxyStatus.Invited;

    public Guid ConversationId { get; set; }

    public Guid? TargetProxyId { get; set; }

    public string CybercardCacheJson { get; set; } = "{}";

    public string PermissionsJson { get; set; } = "{}";

    public string OutgoingRelationsJson { get; set; } = "[]";

    public string IncomingRelationsJson { get; set; } = "[]";

    public string? ErrorMessage { get; set; }

    public DateTime? NextRetryAt { get; set; }

    public int RetryCount { get; set; }

    public DateTime? LastDeliveryAttempt { get; set; }

    public bool WasDelayed { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>Marks the link rejected.</summary>
    public void Reject() => Status = ProxyStatus.Rejected;

    /// <summary>Marks the link blocked.</summary>
    public void Block() => Status = ProxyStatus.Blocked;

    /// <summary>Makes the linked agent a follower.</summary>
    public void SetAsFollower() => Status = ProxyStatus.Follower;
}

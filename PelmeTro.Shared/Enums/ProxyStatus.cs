namespace PelmeTro.Shared.Enums;

/// <summary>
/// State of a proxy link to another agent.
/// </summary>
public enum ProxyStatus
{
    Invited,
    Rejected,
    Blocked,
    Follower
}

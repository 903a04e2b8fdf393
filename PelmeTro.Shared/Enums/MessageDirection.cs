namespace PelmeTro.Shared.Enums;

/// <summary>
/// Whether a mailbox message was received or sent by the agent.
/// </summary>
public enum MessageDirection
{
    Incoming,
    Outgoing
}

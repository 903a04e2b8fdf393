using PelmeTro.Domain.Models;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Delivers notifications to agents.
/// </summary>
public interface INotificationSender
{
    /// <summary>Sends the notification; true when it was delivered.</summary>
    Task<bool> SendNotificationAsync(AgentNotification notification, CancellationToken cancellationToken = default);
}

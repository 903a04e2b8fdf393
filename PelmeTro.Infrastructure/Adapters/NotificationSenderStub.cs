/*
 * Implements INotificationSender with its only member throwing NotSupportedException, so nothing
 * is sent and no bool result is ever returned.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Models;

namespace PelmeTro.Infrastructure.Adapters;

/// <summary>
/// Временная заглушка <see cref="INotificationSender"/>.
/// Доставка уведомлений идёт через существующие A2A/SignalR-сервисы.
/// </summary>
public sealed class NotificationSenderStub : INotificationSender
{
    /// <summary>
    /// Throws synchronously on call instead of returning a faulted Task.
    /// </summary>
    public Task<bool> SendNotificationAsync(AgentNotification notification, CancellationToken cancellationToken = default)
        => throw new NotSupportedException(
            "INotificationSender.SendNotificationAsync: адаптер доставки уведомлений ещё не реализован. " +
            "Автономный режим использует существующие A2A/SignalR-сервисы.");
}

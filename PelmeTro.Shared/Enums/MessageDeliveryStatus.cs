namespace PelmeTro.Shared.Enums;

/// <summary>
/// Delivery state of an outgoing message; rows from before delivery tracking count as Delivered.
/// </summary>
public enum MessageDeliveryStatus
{
    Pending = 0,
    Delivered = 1,
    Failed = 2
}

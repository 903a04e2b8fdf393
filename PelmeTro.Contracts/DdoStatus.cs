namespace PelmeTro.Contracts;

/// <summary>
/// Registry state of a DID document.
/// </summary>
public enum DdoStatus
{
    Pending,
    Confirmed
}

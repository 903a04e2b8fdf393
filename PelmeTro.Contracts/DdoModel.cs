namespace PelmeTro.Contracts;

/// <summary>
/// DID document of an agent as published to a DID registry.
/// </summary>
public class DdoModel
{
    public string Did { get; set; } = string.Empty;

    public DdoStatus Status { get; set; }

    /// <summary>Base64 signature over the document, set when it is signed.</summary>
    public string? Signature { get; set; }
}

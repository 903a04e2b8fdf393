namespace PelmeTro.Contracts;

/// <summary>
/// Type of principal an agent acts for, stored as its string value.
/// </summary>
public sealed record PrincipalType(string Value)
{
    /// <summary>The stored string form.</summary>
    public override string ToString() => Value;
}

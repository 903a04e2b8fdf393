namespace PelmeTro.Shared.Enums;

/// <summary>
/// Kind of a stored file, persisted as its integer value.
/// </summary>
public enum FileType
{
}

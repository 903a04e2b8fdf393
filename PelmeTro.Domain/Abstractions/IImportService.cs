namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Imports an agent's data.
/// </summary>
public interface IImportService
{
}

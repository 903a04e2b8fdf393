namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Exports an agent's data.
/// </summary>
public interface IExportService
{
}

using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Domain.Services;

/// <summary>
/// Default <see cref="IExportService"/>.
/// </summary>
public class ExportService : IExportService
{
}

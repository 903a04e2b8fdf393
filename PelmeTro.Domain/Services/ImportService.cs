using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Domain.Services;

/// <summary>
/// Default <see cref="IImportService"/>.
/// </summary>
public class ImportService : IImportService
{
}

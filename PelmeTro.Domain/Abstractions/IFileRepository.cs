using PelmeTro.Domain.Entities;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// File metadata persistence with lookups by message and by owner.
/// </summary>
public interface IFileRepository : IRepository<FileMetadata>
{
    Task<IReadOnlyList<FileMetadata>> GetByMessageIdAsync(Guid messageId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FileMetadata>> GetByOwnerAsync(Guid ownerAgentId, CancellationToken cancellationToken = default);
}

using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Repositories;

/// <summary>
/// Entity Framework Core repository for FileMetadata entities.
/// </summary>
public class FileRepository : Repository<FileMetadata>, IFileRepository
{
    /// <summary>
    /// Each query opens its own context, so returned entities are detached.
    /// </summary>
    public FileRepository(IDbContextFactory<PelmeTroDbContext> contextFactory) : base(contextFactory)
    {
    }

    /// <summary>
    /// Gets all files for a message.
    /// </summary>
    public async Task<IReadOnlyList<FileMetadata>> GetByMessageIdAsync(
        Guid messageId,
        CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        // Oldest first, so attachments come back in upload order. A message with no files yields
        // an empty list, not null.
        return await context.Set<FileMetadata>()
            .Where(f => f.MessageId == messageId)
            .OrderBy(f => f.UploadedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets all files owned by an agent.
    /// </summary>
    public async Task<IReadOnlyList<FileMetadata>> GetByOwnerAsync(
        Guid ownerAgentId,
        CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        // Newest first, the reverse of GetByMessageIdAsync.
        return await context.Set<FileMetadata>()
            .Where(f => f.OwnerAgentId == ownerAgentId)
            .OrderByDescending(f => f.UploadedAt)
            .ToListAsync(cancellationToken);
    }
}

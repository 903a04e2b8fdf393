/*
 * Checks the two list orders of the file repository: files of a message come back oldest upload
 * first whatever their owner, and files of an owner come back newest first whatever their message.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;

namespace PelmeTro.Infrastructure.Tests;

public class FileRepositoryTests
{
    [Fact]
    public async Task Files_ByMessageOldestFirstAndByOwnerNewestFirst()
    {
        await using var host = await TestHost.CreateAsync();
        var files = host.Get<IFileRepository>();
        var (owner, messageId) = (Guid.NewGuid(), Guid.NewGuid());
        var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        FileMetadata File(string name, int hour, Guid ownerId, Guid? message) => new()
        {
            Name = name, Path = $"/files/{name}", UploadedAt = start.AddHours(hour), OwnerAgentId = ownerId, MessageId = message
        };
        // Rows are inserted out of upload order ('second' before 'first'), so passing assertions
        // show sorting, not insertion order.
        foreach (var file in new[]
                 {
                     File("second", 1, owner, messageId), File("first", 0, owner, messageId),
                     File("loose", 2, owner, null), File("foreign", 3, Guid.NewGuid(), messageId)
                 })
            await files.AddAsync(file);

        // 'loose' has no message and drops out, while 'foreign' belongs to another owner yet still
        // counts for the message.
        Assert.Equal(["first", "second", "foreign"], (await files.GetByMessageIdAsync(messageId)).Select(f => f.Name));
        Assert.Equal(["loose", "second", "first"], (await files.GetByOwnerAsync(owner)).Select(f => f.Name));
    }
}

/*
 * Maps FileMetadata to the FileMetadata table with a generated key, required name, path, upload
 * time, file type and owner, and an optional message link. Indexes on the owner and message ids
 * support lookups by either.
 */
using PelmeTro.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PelmeTro.Shared.Enums;

namespace PelmeTro.Infrastructure.Data.Configurations;

public class FileMetadataConfiguration : IEntityTypeConfiguration<FileMetadata>
{
    public void Configure(EntityTypeBuilder<FileMetadata> builder)
    {
        builder.ToTable("FileMetadata");

        builder.HasKey(f => f.Id);

        builder.Property(f => f.Id)
               .ValueGeneratedOnAdd();

        builder.Property(f => f.Name)
               .IsRequired()
               .HasMaxLength(500);

        builder.Property(f => f.ContentType)
               .HasMaxLength(200);

        builder.Property(f => f.Path)
               .IsRequired()
               .HasMaxLength(1000);

        builder.Property(f => f.UploadedAt)
               .IsRequired();

        builder.Property(f => f.MessageId)
               .IsRequired(false);

        // The enum is stored as its integer value, so renumbering or reordering members changes
        // what existing rows mean.
        builder.Property(f => f.FileType)
               .IsRequired()
               .HasConversion<int>();

        builder.Property(f => f.OwnerAgentId)
               .IsRequired();

        builder.HasIndex(f => f.OwnerAgentId);
        builder.HasIndex(f => f.MessageId);
    }
}

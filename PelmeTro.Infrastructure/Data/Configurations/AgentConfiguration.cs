/*
 * Maps the Agent entity to the Agents table for EF Core. It sets the key, the required fields and
 * their lengths, and unique AgentUrl and Did values. It adds text conversions for the principal
 * type and the JSON columns, and cascade-deleting links to proxies and messages. Cybercard,
 * Settings and Ddo are left out of the model, so only their JSON string forms are stored.
 */
using PelmeTro.Domain.Entities;
using PelmeTro.Contracts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PelmeTro.Infrastructure.Data.Configurations;

public class AgentConfiguration : IEntityTypeConfiguration<Agent>
{
    public void Configure(EntityTypeBuilder<Agent> builder)
    {
        builder.ToTable("Agents");

        builder.HasKey(a => a.Id);

        builder.Property(a => a.Id)
               .ValueGeneratedOnAdd();

        builder.Property(a => a.Name)
               .IsRequired()
               .HasMaxLength(200);

        builder.Property(a => a.AgentUrl)
               .IsRequired()
               .HasMaxLength(500);

        // A second agent with the same AgentUrl fails at save time; Did below gets the same rule.
        builder.HasIndex(a => a.AgentUrl)
               .IsUnique();

        builder.Property(a => a.Did)
               .IsRequired()
               .HasMaxLength(500);

        builder.HasIndex(a => a.Did)
               .IsUnique();

        // Stored as the ToString text and rebuilt through the PrincipalType constructor on read,
        // so the two must round-trip.
        builder.Property(a => a.Type)
               .IsRequired()
               .HasConversion(
                   v => v.ToString(),
                   v => new PrincipalType(v))
               .HasMaxLength(100);

        builder.Property(a => a.PublicKey)
               .IsRequired()
               .HasMaxLength(500);

        builder.Property(a => a.WebsiteUrl)
               .IsRequired(false)
               .HasMaxLength(500);

        builder.Property(a => a.PrivateKeyEncrypted)
               .IsRequired()
               .HasMaxLength(500);

        // On read, a null or empty stored value becomes "{}", so the entity always holds a JSON
        // object text; writes pass through unchanged.
        builder.Property(a => a.CybercardJson)
               .IsRequired()
               .HasColumnType("TEXT")
               .HasConversion(
                   v => v,
                   v => string.IsNullOrEmpty(v) ? "{}" : v);

        builder.Property(a => a.SettingsJson)
               .HasColumnType("TEXT")
               .HasConversion(
                   v => v,
                   v => string.IsNullOrEmpty(v) ? "{}" : v);

        // Unlike the two JSON columns above, DdoJson has no read conversion, so an empty value
        // comes back as stored.
        builder.Property(a => a.DdoJson)
               .HasColumnType("TEXT");

        builder.Ignore(a => a.Cybercard);
        builder.Ignore(a => a.Settings);
        builder.Ignore(a => a.Ddo);

        // Deleting an agent also deletes its proxies and messages through the AgentId foreign key.
        builder.HasMany(a => a.Proxies)
               .WithOne(p => p.Owner)
               .HasForeignKey(p => p.AgentId)
               .OnDelete(DeleteBehavior.Cascade);

        builder.HasMany(a => a.Messages)
               .WithOne(m => m.Owner)
               .HasForeignKey(m => m.AgentId)
               .OnDelete(DeleteBehavior.Cascade);
    }
}

using PelmeTro.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Data;

/// <summary>
/// EF Core context of the back end; entity mappings come from the configurations in this assembly.
/// </summary>
public class PelmeTroDbContext : DbContext
{
    public PelmeTroDbContext(DbContextOptions<PelmeTroDbContext> options) : base(options)
    {
    }

    public DbSet<Agent> Agents => Set<Agent>();

    public DbSet<ProxyAgent> Proxies => Set<ProxyAgent>();

    public DbSet<MailboxMessage> Messages => Set<MailboxMessage>();

    public DbSet<FileMetadata> Files => Set<FileMetadata>();

    public DbSet<Room> Rooms => Set<Room>();

    public DbSet<RoomMessage> RoomMessages => Set<RoomMessage>();

    public DbSet<RoomParticipant> RoomParticipants => Set<RoomParticipant>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(PelmeTroDbContext).Assembly);
    }
}

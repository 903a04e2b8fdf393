using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Repositories;

/// <summary>
/// Entity Framework Core repository for Room entities.
/// </summary>
public class RoomRepository : Repository<Room>, IRoomRepository
{
    public RoomRepository(IDbContextFactory<PelmeTroDbContext> contextFactory) : base(contextFactory) { }
}

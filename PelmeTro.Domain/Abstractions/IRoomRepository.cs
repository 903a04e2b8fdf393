using PelmeTro.Domain.Entities;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Room persistence.
/// </summary>
public interface IRoomRepository : IRepository<Room>
{
}

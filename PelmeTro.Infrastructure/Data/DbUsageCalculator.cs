/*
 * Estimates how much data an agent holds by adding up string lengths across its messages, proxies
 * and files. It also counts its owned rooms, plus the messages and participants of those rooms.
 * Each table is one database-side SUM query.
 */
using PelmeTro.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Data;

public static class DbUsageCalculator
{
    /// <summary>Суммирует размер данных агента (байты), подсчитанных в БД.</summary>
    public static async Task<long> SumAgentBytesAsync(PelmeTroDbContext db, Guid agentId, CancellationToken ct = default)
    {
        var total = 0L;

        // Casting the first term to long makes each sum 64-bit, and nullable columns add 0 when
        // null. Example: content of 10, no payload or signature, partner URL of 20 and name of 5
        // adds 35.
        total += await db.Messages
            .Where(m => m.AgentId == agentId)
            .SumAsync(m => (long)m.Content.Length +
                           (m.PayloadJson != null ? m.PayloadJson.Length : 0) +
                           (m.Signature != null ? m.Signature.Length : 0) +
                           m.PartnerAgentUrl.Length + m.PartnerAgentName.Length, ct);
        total += await db.Proxies
            .Where(p => p.AgentId == agentId)
            .SumAsync(p => (long)p.AgentUrl.Length + p.CybercardCacheJson.Length + p.PermissionsJson.Length +
                           p.OutgoingRelationsJson.Length + p.IncomingRelationsJson.Length +
                           (p.ErrorMessage != null ? p.ErrorMessage.Length : 0), ct);
        // Only a file's name, content type and path strings are counted, not the stored file
        // itself.
        total += await db.Files
            .Where(f => f.OwnerAgentId == agentId)
            .SumAsync(f => (long)f.Name.Length + f.ContentType.Length + f.Path.Length, ct);
        total += await db.Rooms
            .Where(r => r.OwnerAgentId == agentId)
            .SumAsync(r => (long)r.Name.Length + r.OwnerAgentUrl.Length, ct);
        // roomIds is never executed on its own; the two Contains filters below turn it into a
        // subquery over the agent's rooms.
        var roomIds = db.Rooms.Where(r => r.OwnerAgentId == agentId).Select(r => r.Id);
        total += await db.RoomMessages
            .Where(m => roomIds.Contains(m.RoomId))
            .SumAsync(m => (long)m.Content.Length + m.FromAgentUrl.Length + m.FromAgentName.Length, ct);
        total += await db.RoomParticipants
            .Where(p => roomIds.Contains(p.RoomId))
            .SumAsync(p => (long)p.AgentUrl.Length + p.Name.Length + p.Role.Length, ct);
        return total;
    }
}

using PelmeTro.Contracts;
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Domain.Specifications.AgentSpecifications;
using PelmeTro.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Repositories;

/// <summary>
/// Entity Framework Core repository for Agent (identity) entities.
/// Provides specialized queries by URL, DID, type, and search capabilities.
/// </summary>
public class AgentRepository : Repository<Agent>, IAgentRepository
{
    public AgentRepository(IDbContextFactory<PelmeTroDbContext> contextFactory) : base(contextFactory)
    {
    }

    /// <summary>
    /// Gets the agent by its AgentUrl (unique identifier).
    /// </summary>
    public async Task<Agent?> GetByUrlAsync(string agentUrl, CancellationToken cancellationToken = default)
    {
        // Each call opens and disposes its own context from the factory, so returned entities are
        // detached. Changes made to them are not saved unless they are attached to another
        // context.
        await using var context = CreateContext();
        // The URL identifies the same agent in more than one form — some call
        // sites hold the trailing-slash AbsoluteUri, others URI.ToString()
        // (which drops a bare "/") or the explicit-default-port form
        // ("https://host:443/"). Match every form a caller might resolve the
        // agent by, in either direction, so no equivalent URL ever misses on a
        // nonexistent exact row.
        var variants = UrlVariants(agentUrl);
        // Any stored form among the variants matches. If several rows hold equivalent forms, which
        // one FirstOrDefault returns is not fixed, since no order is applied.
        return await context.Set<Agent>()
            .FirstOrDefaultAsync(a => variants.Contains(a.AgentUrl), cancellationToken);
    }

    /// <summary>
    /// Gets the agent by its DID.
    /// </summary>
    public async Task<Agent?> GetByDidAsync(string did, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<Agent>()
            .FirstOrDefaultAsync(a => a.Did == did, cancellationToken);
    }

    /// <summary>
    /// Gets all agents of a specific type (e.g., Worker, Human).
    /// </summary>
    public async Task<IReadOnlyList<Agent>> GetByTypeAsync(PrincipalType type, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<Agent>()
            .Where(a => a.Type == type)
            .OrderBy(a => a.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Searches agents by name (partial match, case-insensitive).
    /// </summary>
    public async Task<IReadOnlyList<Agent>> SearchByNameAsync(
        string searchTerm,
        int maxResults = 50,
        CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();

        // Use LIKE for partial matching; wildcard characters in the term are escaped
        var escaped = searchTerm?.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        var pattern = $"%{escaped}%";

        // The {0} and {1} placeholders become database parameters, so the pattern and limit are
        // never spliced into the SQL text. Results are capped at maxResults, ordered by Name.
        return await context.Set<Agent>()
            .FromSqlRaw(
                "SELECT * FROM Agents WHERE Name LIKE {0} ESCAPE '\\' ORDER BY Name LIMIT {1}",
                pattern,
                maxResults)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Checks if an agent with the given URL exists.
    /// </summary>
    public async Task<bool> ExistsByUrlAsync(string agentUrl, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        // Uses the same variant set as GetByUrlAsync, so an existence check and a lookup agree on
        // which URLs count as the same agent.
        var variants = UrlVariants(agentUrl);
        return await context.Set<Agent>().AnyAsync(a => variants.Contains(a.AgentUrl), cancellationToken);
    }

    /// <summary>
    /// Every form of a URL that should resolve to the same agent: the presented
    /// form plus its form without a bare "/" (keeping a non-default port) and its
    /// explicit-port form; for a root URL, both of those also with the trailing "/".
    /// </summary>
    private static IReadOnlyList<string> UrlVariants(string agentUrl)
    {
        // The presented string is always kept as given, so an exact stored match still hits even
        // when it does not parse as an absolute URI.
        var variants = new List<string> { agentUrl };
        if (Uri.TryCreate(agentUrl, UriKind.Absolute, out var u))
        {
            var path = u.AbsolutePath == "/" ? string.Empty : u.AbsolutePath;
            var bare = $"{u.Scheme}://{u.Authority}{path}";
            var explicitPort = $"{u.Scheme}://{u.Host}:{u.Port}{path}";
            var forms = path.Length == 0
                ? new[] { bare, explicitPort, bare + "/", explicitPort + "/" }
                : new[] { bare, explicitPort };
            foreach (var form in forms)
                if (!variants.Contains(form)) variants.Add(form);
        }
        return variants;
    }

    /// <summary>
    /// Checks if an agent with the given DID exists.
    /// </summary>
    public async Task<bool> ExistsByDidAsync(string did, CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();
        return await context.Set<Agent>().AnyAsync(a => a.Did == did, cancellationToken);
    }

    /// <summary>
    /// Gets agent with all associated proxies (eager loaded).
    /// </summary>
    public async Task<Agent?> GetWithProxiesAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var specification = new ByIdWithProxies(id);
        return await FindOneAsync(specification, cancellationToken);
    }

    /// <summary>
    /// Gets agent with messages (paginated, ordered by date descending).
    /// </summary>
    public async Task<Agent?> GetWithMessagesAsync(
        Guid id,
        int skip = 0,
        int take = 100,
        CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();

        // The projection builds a new Agent, so Proxies are left empty. Skip and take page only
        // the messages, newest SentAt first. For example, skip 100 and take 100 give messages
        // 101–200.
        return await context.Set<Agent>()
            .Include(a => a.Messages)
            .Where(a => a.Id == id)
            .Select(a => new Agent
            {
                Id = a.Id,
                Name = a.Name,
                AgentUrl = a.AgentUrl,
                Did = a.Did,
                Type = a.Type,
                PublicKey = a.PublicKey,
                WebsiteUrl = a.WebsiteUrl,
                PrivateKeyEncrypted = a.PrivateKeyEncrypted,
                CybercardJson = a.CybercardJson,
                SettingsJson = a.SettingsJson,
                DdoJson = a.DdoJson,
                CreatedAt = a.CreatedAt,
                UpdatedAt = a.UpdatedAt,
                Messages = a.Messages
                    .OrderByDescending(m => m.SentAt)
                    .Skip(skip)
                    .Take(take)
                    .ToList()
            })
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Gets an agent with export data (includes related entities: Proxies + Messages).
    /// </summary>
    public async Task<Agent?> GetExportDataAsync(
        Guid id,
        CancellationToken cancellationToken = default)
    {
        await using var context = CreateContext();

        // Loads all of the agent's proxies and messages in one query with no paging, so the result
        // size grows with the agent's history.
        return await context.Set<Agent>()
            .Include(a => a.Proxies)
            .Include(a => a.Messages)
            .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
    }
}

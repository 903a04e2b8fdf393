using System.Text.Json;
using System.Text.Json.Nodes;
using PelmeTro.Contracts;

namespace PelmeTro.Domain.Entities;

/// <summary>
/// An agent (identity) hosted by this node, with its keys, proxy links and mailbox.
/// </summary>
public class Agent
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string AgentUrl { get; set; } = string.Empty;

    public string Did { get; set; } = string.Empty;

    public PrincipalType Type { get; set; } = new(string.Empty);

    public string PublicKey { get; set; } = string.Empty;

    public string? WebsiteUrl { get; set; }

    public string PrivateKeyEncrypted { get; set; } = string.Empty;

    public string CybercardJson { get; set; } = "{}";

    public string SettingsJson { get; set; } = "{}";

    public string? DdoJson { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    public ICollection<ProxyAgent> Proxies { get; set; } = new List<ProxyAgent>();

    public ICollection<MailboxMessage> Messages { get; set; } = new List<MailboxMessage>();

    /// <summary>Object form of <see cref="CybercardJson"/>: read from and written to it.</summary>
    public JsonObject? Cybercard
    {
        get => JsonNode.Parse(CybercardJson)?.AsObject();
        set => CybercardJson = value?.ToJsonString() ?? "{}";
    }

    /// <summary>Object form of <see cref="SettingsJson"/>: read from and written to it.</summary>
    public JsonObject? Settings
    {
        get => JsonNode.Parse(SettingsJson)?.AsObject();
        set => SettingsJson = value?.ToJsonString() ?? "{}";
    }

    /// <summary>Object form of <see cref="DdoJson"/>: read from and written to it.</summary>
    public DdoModel? Ddo
    {
        get => DdoJson is null ? null : JsonSerializer.Deserialize<DdoModel>(DdoJson);
        set => DdoJson = value is null ? null : JsonSerializer.Serialize(value);
    }
}

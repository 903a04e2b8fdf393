/*
 * Runs a small end-to-end demo. It builds the infrastructure services, makes sure the database
 * exists, and loads or creates one agent by its DID. It then adds a proxy and an outgoing message
 * and publishes a DID document. Finally it reads everything back and prints counts and the agent's
 * storage usage.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelmeTro.Contracts;
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Entities;
using PelmeTro.Infrastructure;
using PelmeTro.Infrastructure.Data;
using PelmeTro.Shared.Enums;

// The host's part: configuration, registration, database creation and schema upgrade at start.
var dbPath = args.Length > 0 ? args[0] : "pelmetro.db";
// The data source is the first command-line argument if one is given, otherwise pelmetro.db.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["ConnectionStrings:DefaultConnection"] = $"Data Source={dbPath}"
    })
    .Build();
await using var services = new ServiceCollection().AddInfrastructure(configuration).BuildServiceProvider();
var contextFactory = services.GetRequiredService<IDbContextFactory<PelmeTroDbContext>>();
await using (var db = await contextFactory.CreateDbContextAsync())
{
    // EnsureCreatedAsync does nothing when the database already exists, so an existing file keeps
    // its schema and any column changes are left to the next call.
    await db.Database.EnsureCreatedAsync();
    await SchemaInitializer.EnsureSchemaColumnsAsync(db);
}

using var scope = services.CreateScope();
var store = scope.ServiceProvider.GetRequiredService<IDataStore>();
var registry = scope.ServiceProvider.GetRequiredService<IDidRegistry>();

const string did = "did:example:alice";
var agent = await store.LoadAgentAsync(did);
// Only the first run creates the agent; later runs load it by the same DID and skip key
// generation.
if (agent is null)
{
    using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    // The private key is stored as base64 PKCS#8 of a P-256 key, which is the form
    // CryptoService.SignDdo imports.
    agent = new Agent
    {
        Name = "Alice",
        AgentUrl = "https://alice.example/",
        Did = did,
        Type = new PrincipalType("Human"),
        PrivateKeyEncrypted = Convert.ToBase64String(key.ExportPkcs8PrivateKey()),
        PublicKey = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo())
    };
    await store.SaveAgentAsync(agent);
}

await store.SaveProxyAsync(new ProxyAgent { AgentId = agent.Id, AgentUrl = "https://bob.example/" });
await store.SaveMessageAsync(new MailboxMessage
{
    AgentId = agent.Id,
    Content = "Hello, Bob",
    PartnerAgentUrl = "https://bob.example/",
    PartnerAgentName = "Bob",
    Direction = MessageDirection.Outgoing
});
// The document is sent with no Signature and with Status at its enum default, Pending.
await registry.PublishDdoAsync(new DdoModel { Did = did });

var proxies = await store.LoadProxiesAsync(did);
var messages = await store.LoadMessagesAsync(did);
var ddo = await registry.GetDdoAsync(did);
// Usage is read through a new context from the factory, separate from the scoped services above.
await using var usageDb = await contextFactory.CreateDbContextAsync();
var usage = await DbUsageCalculator.SumAgentBytesAsync(usageDb, agent.Id);

Console.WriteLine($"Agent: {agent.Name} ({agent.Did}) at {agent.AgentUrl}");
Console.WriteLine($"Proxies: {proxies.Count}");
Console.WriteLine($"Messages: {messages.Count}");
Console.WriteLine($"DDO: {ddo?.Did}, status {ddo?.Status}, signed: {ddo?.Signature is not null}");
Console.WriteLine($"Usage: {usage} bytes");

/*
 * Gives each test its own SQLite file in the temp folder, wired through AddInfrastructure and
 * resolved from a single scope, plus a raw connection for direct SQL. CreateAsync builds the EF
 * schema and runs the schema initializer. The bare constructor leaves the file empty so a test can
 * lay down an older schema first. Disposal releases scope and provider before deleting the file.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelmeTro.Contracts;
using PelmeTro.Domain.Entities;
using PelmeTro.Infrastructure.Data;

namespace PelmeTro.Infrastructure.Tests;

/// <summary>
/// The library as a host joins it: AddInfrastructure on a new temporary SQLite file, one scope.
/// </summary>
public sealed class TestHost : IAsyncDisposable
{
    /// <summary>
    /// A fresh GUID per host keeps tests on separate files.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"pelmetro-test-{Guid.NewGuid():N}.db");
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public TestHost()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:DefaultConnection"] = ConnectionString
            })
            .Build();
        Services = new ServiceCollection().AddInfrastructure(configuration);
        _provider = Services.BuildServiceProvider();
        _scope = _provider.CreateScope();
    }

    public IServiceCollection Services { get; }

    /// <summary>
    /// Pooling is off so closed connections release the file and it can be deleted at disposal.
    /// </summary>
    public string ConnectionString => $"Data Source={_path};Pooling=False";

    /// <summary>A host with the database created and the schema initializer run, as at start.</summary>
    public static async Task<TestHost> CreateAsync()
    {
        var host = new TestHost();
        await using var db = host.CreateContext();
        await db.Database.EnsureCreatedAsync();
        await SchemaInitializer.EnsureSchemaColumnsAsync(db);
        return host;
    }

    /// <summary>
    /// Every service comes from the one scope, so scoped services are shared across all calls
    /// within a test.
    /// </summary>
    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Each call returns a new context from the registered factory, and the caller disposes it.
    /// </summary>
    public PelmeTroDbContext CreateContext() => Get<IDbContextFactory<PelmeTroDbContext>>().CreateDbContext();

    /// <summary>Runs a query on the file directly and gives the first column of each row.</summary>
    public async Task<List<object>> QueryAsync(string sql)
    {
        await using var connection = new SqliteConnection(ConnectionString);
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await using var reader = await command.ExecuteReaderAsync();
        var values = new List<object>();
        while (await reader.ReadAsync()) values.Add(reader.GetValue(0));
        return values;
    }

    /// <summary>
    /// Did gets a fresh GUID so agents stay distinct even with equal names; the URL defaults to a
    /// host built from the lower-cased name.
    /// </summary>
    public static Agent NewAgent(string name, string? url = null, string type = "Human") => new()
    {
        Name = name,
        AgentUrl = url ?? $"https://{name.ToLowerInvariant()}.example/",
        Did = $"did:test:{Guid.NewGuid():N}",
        Type = new PrincipalType(type)
    };

    public async ValueTask DisposeAsync()
    {
        // Scope and provider are disposed before the file is deleted.
        _scope.Dispose();
        await _provider.DisposeAsync();
        File.Delete(_path);
    }
}

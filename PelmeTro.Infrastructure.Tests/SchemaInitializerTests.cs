/*
 * Checks the schema upgrade on a hand-made older database. Missing columns are appended to four
 * tables, integer message types become text names, existing messages get delivery status 1, and
 * user_version becomes 1. A second run changes nothing. A database whose user_version is above the
 * supported version is refused before any column is added.
 */
using PelmeTro.Infrastructure.Data;

namespace PelmeTro.Infrastructure.Tests;

public class SchemaInitializerTests
{
    [Fact]
    public async Task EnsureSchemaColumns_UpgradesAnOlderDatabaseOnce()
    {
        // The bare constructor is used so EF never creates the full schema and only the tables
        // below exist.
        await using var host = new TestHost();
        await host.QueryAsync(@"
CREATE TABLE Agents (Id TEXT PRIMARY KEY);
CREATE TABLE Proxies (Id TEXT PRIMARY KEY);
CREATE TABLE RoomParticipants (Id TEXT PRIMARY KEY);
CREATE TABLE Messages (Id TEXT PRIMARY KEY, Type INTEGER);
INSERT INTO Messages VALUES ('a', 0), ('b', 1), ('c', 2);");

        await using (var db = host.CreateContext())
            await SchemaInitializer.EnsureSchemaColumnsAsync(db);

        Assert.Equal(["Id", "LastSeen", "PrincipalLastSeen", "WebsiteUrl", "DdoJson", "RecoveryCodeHash"],
            await host.QueryAsync("SELECT name FROM pragma_table_info('Agents')"));
        Assert.Equal(["Id", "Type", "DeliveryStatus", "RetryCount", "NextRetryAt", "LastDeliveryAttempt", "WasDelayed"],
            await host.QueryAsync("SELECT name FROM pragma_table_info('Messages')"));
        Assert.Equal(["Id", "NextRetryAt", "RetryCount", "LastDeliveryAttempt", "WasDelayed"],
            await host.QueryAsync("SELECT name FROM pragma_table_info('Proxies')"));
        Assert.Equal(["Id", "InviteNextRetryAt", "InviteRetryCount", "InviteWasDelayed"],
            await host.QueryAsync("SELECT name FROM pragma_table_info('RoomParticipants')"));
        // ORDER BY Id keeps rows a, b and c aligned with their old types 0, 1 and 2.
        Assert.Equal(["text", "command", "geoUpdate"], await host.QueryAsync("SELECT Type FROM Messages ORDER BY Id"));
        // Value 1 is MessageDeliveryStatus.Delivered.
        Assert.Equal([1L, 1L, 1L], await host.QueryAsync("SELECT DeliveryStatus FROM Messages"));
        Assert.Equal([1L], await host.QueryAsync("PRAGMA user_version"));

        // The full schema SQL is captured so the second run can be shown to alter nothing.
        var schema = await host.QueryAsync("SELECT sql FROM sqlite_master");
        await using (var db = host.CreateContext())
            await SchemaInitializer.EnsureSchemaColumnsAsync(db);

        Assert.Equal(schema, await host.QueryAsync("SELECT sql FROM sqlite_master"));
        Assert.Equal(["text", "command", "geoUpdate"], await host.QueryAsync("SELECT Type FROM Messages ORDER BY Id"));
        Assert.Equal([1L], await host.QueryAsync("PRAGMA user_version"));
    }

    [Fact]
    public async Task EnsureSchemaColumns_RefusesANewerSchemaBeforeAddingColumns()
    {
        await using var host = new TestHost();
        await host.QueryAsync($"CREATE TABLE Agents (Id TEXT); PRAGMA user_version = {SchemaInitializer.CurrentSchemaVersion + 1};");

        await using (var db = host.CreateContext())
            await Assert.ThrowsAsync<InvalidOperationException>(() => SchemaInitializer.EnsureSchemaColumnsAsync(db));

        // Agents still has only Id, so the version check runs before any column is altered.
        Assert.Equal(["Id"], await host.QueryAsync("SELECT name FROM pragma_table_info('Agents')"));
    }
}

using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Infrastructure.Data;

public static class SchemaInitializer
{
    /// <summary>
    /// Агрегированная версия схемы. Хранится в PRAGMA user_version.
    /// Увеличивать на +1, если добавлен новый этап EnsureSchemaColumnsAsync.
    /// Если в БД записано больше, чем текущий код ожидает — откат сервера не разрешается.
    /// </summary>
    public const int CurrentSchemaVersion = 1;

    public static async Task EnsureSchemaColumnsAsync(PelmeTroDbContext db, CancellationToken cancellationToken = default)
    {
        var connection = db.Database.GetDbConnection();
        // The finally block closes the connection only if this method opened it, leaving a
        // caller's open connection as it was.
        var wasOpen = connection.State == System.Data.ConnectionState.Open;
        if (!wasOpen) await connection.OpenAsync(cancellationToken);
        try
        {
            var dbVersion = await GetUserVersionAsync(connection, cancellationToken);
            // A higher stored number means newer code wrote the database, so the method stops
            // before changing anything. Example: user_version 2 against CurrentSchemaVersion 1
            // throws.
            if (dbVersion > CurrentSchemaVersion)
            {
                throw new InvalidOperationException(
                    $"БД имеет schema_version={dbVersion}, а этот код поддерживает максимум {CurrentSchemaVersion}. " +
                    "Похоже на откат на старую версию — установите совместимый образ или восстановите бэкап БД.");
            }

            // Each call adds a column only when its table exists and lacks it. NOT NULL columns
            // carry a DEFAULT because SQLite cannot add them to a table with rows otherwise.
            await EnsureColumnAsync(db, connection, "Agents", "LastSeen", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Agents", "PrincipalLastSeen", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Agents", "WebsiteUrl", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Agents", "DdoJson", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Agents", "RecoveryCodeHash", "TEXT NULL");

            await EnsureColumnAsync(db, connection, "Messages", "DeliveryStatus", "INTEGER NOT NULL DEFAULT 1");
            await EnsureColumnAsync(db, connection, "Messages", "RetryCount", "INTEGER NOT NULL DEFAULT 0");
            await EnsureColumnAsync(db, connection, "Messages", "NextRetryAt", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Messages", "LastDeliveryAttempt", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Messages", "WasDelayed", "INTEGER NOT NULL DEFAULT 0");
            await EnsureColumnAsync(db, connection, "Proxies", "NextRetryAt", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Proxies", "RetryCount", "INTEGER NOT NULL DEFAULT 0");
            await EnsureColumnAsync(db, connection, "Proxies", "LastDeliveryAttempt", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "Proxies", "WasDelayed", "INTEGER NOT NULL DEFAULT 0");

            await EnsureColumnAsync(db, connection, "RoomParticipants", "InviteNextRetryAt", "TEXT NULL");
            await EnsureColumnAsync(db, connection, "RoomParticipants", "InviteRetryCount", "INTEGER NOT NULL DEFAULT 0");
            await EnsureColumnAsync(db, connection, "RoomParticipants", "InviteWasDelayed", "INTEGER NOT NULL DEFAULT 0");

            // Rows whose Type still holds 0, 1 or 2 get the matching name; the WHERE limits the
            // update to those values. This runs on every start and matches no rows once converted.
            await db.Database.ExecuteSqlRawAsync(@"
UPDATE ""Messages""
SET ""Type"" = CASE ""Type""
    WHEN 0 THEN 'text'
    WHEN 1 THEN 'command'
    WHEN 2 THEN 'geoUpdate'
    ELSE ""Type""
END
WHERE ""Type"" IN (0, 1, 2)
");

            // The number is written only after every step succeeds, so a failure part way leaves
            // the old value and the steps repeat next start.
            if (dbVersion < CurrentSchemaVersion)
            {
                await SetUserVersionAsync(connection, CurrentSchemaVersion, cancellationToken);
                Console.WriteLine($"[PelmeTro] Schema version → {CurrentSchemaVersion}");
            }
        }
        finally
        {
            if (!wasOpen)
                await connection.CloseAsync();
        }
    }

    private static async Task<int> GetUserVersionAsync(System.Data.Common.DbConnection connection, CancellationToken ct)
    {
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = "PRAGMA user_version;";
        var scalar = await cmd.ExecuteScalarAsync(ct);
        // A new SQLite database reports user_version 0, so it counts as older than version 1.
        return Convert.ToInt32(scalar);
    }

    private static async Task SetUserVersionAsync(System.Data.Common.DbConnection connection, int version, CancellationToken ct)
    {
        await using var cmd = connection.CreateCommand();
        // PRAGMA не поддерживает параметризацию — int безопасно подставлять напрямую
        cmd.CommandText = $"PRAGMA user_version = {version};";
        await cmd.ExecuteNonQueryAsync(ct);
    }

    private static async Task EnsureColumnAsync(PelmeTroDbContext db, System.Data.Common.DbConnection connection,
        string table, string column, string type)
    {
        var tableExists = false;
        await using (var cmd = connection.CreateCommand())
        {
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name = $table";
            var p = cmd.CreateParameter(); p.ParameterName = "$table"; p.Value = table; cmd.Parameters.Add(p);
            await using var reader = await cmd.ExecuteReaderAsync();
            tableExists = await reader.ReadAsync();
        }

        // Missing tables are skipped rather than created.
        if (!tableExists) return;

        var exists = false;
        await using (var cmd = connection.CreateCommand())
        {
            cmd.CommandText = "SELECT name FROM pragma_table_info($table)";
            var p = cmd.CreateParameter(); p.ParameterName = "$table"; p.Value = table; cmd.Parameters.Add(p);
            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                if (string.Equals(reader.GetString(0), column, StringComparison.OrdinalIgnoreCase))
                {
                    exists = true;
                    break;
                }
            }
        }

        if (!exists)
        {
            // Doubling embedded quotes keeps the names valid inside the double-quoted identifiers
            // below.
            var quotedTable = table.Replace("\"", "\"\"");
            var quotedColumn = column.Replace("\"", "\"\"");
            await db.Database.ExecuteSqlRawAsync($"ALTER TABLE \"{quotedTable}\" ADD COLUMN \"{quotedColumn}\" {type}");
            Console.WriteLine($"[PelmeTro] Added column {table}.{column}");
        }
    }
}

/*
 * Checks that the design-time factory, given no arguments, builds a SQLite context on
 * pelmetro_dev.db beside the Infrastructure project file.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PelmeTro.Infrastructure.Data;

namespace PelmeTro.Infrastructure.Tests;

public class DesignTimeDbContextFactoryTests
{
    [Fact]
    public void CreateDbContext_UsesTheDevDatabaseInTheInfrastructureProjectFolder()
    {
        using var db = new DesignTimeDbContextFactory().CreateDbContext([]);

        Assert.True(db.Database.IsSqlite());
        var dataSource = new SqliteConnectionStringBuilder(db.Database.GetConnectionString()).DataSource;
        Assert.Equal("pelmetro_dev.db", Path.GetFileName(dataSource));
        // The project file being found next to the database is what places the database in the
        // project folder.
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(dataSource)!, "PelmeTro.Infrastructure.csproj")));
    }
}

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace PelmeTro.Infrastructure.Data;

public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<PelmeTroDbContext>
{
    public PelmeTroDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<PelmeTroDbContext>();
        // AppContext.BaseDirectory ends with a separator, so GetParent gives the output directory
        // itself (bin/Debug/net10.0); four more levels up reach the solution root. If the tree is
        // shallower it falls back to the current directory.
        var solutionRoot = Directory.GetParent(AppContext.BaseDirectory)?.Parent?.Parent?.Parent?.Parent?.FullName
                           ?? ".";
        var dbPath = Path.Combine(solutionRoot, "PelmeTro.Infrastructure", "pelmetro_dev.db");
        var connectionString = $"Data Source={dbPath}";

        optionsBuilder.UseSqlite(connectionString);

        return new PelmeTroDbContext(optionsBuilder.Options);
    }
}

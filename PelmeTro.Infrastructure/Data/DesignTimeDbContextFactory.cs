using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace PelmeTro.Infrastructure.Data;

public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<PelmeTroDbContext>
{
    public PelmeTroDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<PelmeTroDbContext>();
        // Walks three levels up from the build output directory to reach the solution root; if the
        // tree is shallower it falls back to the current directory.
        var solutionRoot = Directory.GetParent(AppContext.BaseDirectory)?.Parent?.Parent?.Parent?.FullName
                           ?? ".";
        var dbPath = Path.Combine(solutionRoot, "PelmeTro.Infrastructure", "pelmetro_dev.db");
        var connectionString = $"Data Source={dbPath}";

        optionsBuilder.UseSqlite(connectionString);

        return new PelmeTroDbContext(optionsBuilder.Options);
    }
}

/*
 * Checks that AddInfrastructure registers services that can all be resolved. It also checks that a
 * repository writes into the SQLite file the host configured, read back both by raw SQL and
 * through the repository.
 */
using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Infrastructure.Tests;

public class DependencyInjectionTests
{
    [Fact]
    public async Task AddInfrastructure_ResolvesEveryServiceAndRepositoriesUseTheConfiguredFile()
    {
        await using var host = await TestHost.CreateAsync();
        // Open generic registrations are skipped because GetService cannot resolve a type
        // definition without type arguments.
        foreach (var descriptor in host.Services.Where(d => !d.ServiceType.IsGenericTypeDefinition))
            Assert.NotNull(host.Get<IServiceProvider>().GetService(descriptor.ServiceType));

        var agent = TestHost.NewAgent("Alice");
        await host.Get<IAgentRepository>().AddAsync(agent);

        Assert.Equal(["Alice"], await host.QueryAsync("SELECT Name FROM Agents"));
        Assert.Equal(agent.Id, (await host.Get<IAgentRepository>().GetByDidAsync(agent.Did))?.Id);
    }
}

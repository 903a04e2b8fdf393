using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Services;
using PelmeTro.Infrastructure.Adapters;
using PelmeTro.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PelmeTro.Infrastructure;

/// <summary>
/// Extension methods for registering PelmeTro.Infrastructure services with dependency injection.
/// Example: builder.Services.AddInfrastructure(builder.Configuration);
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Configuration key for the agent-mode preference.
    /// </summary>
    public const string AgentModeConfigKey = "Agent:Mode";

    /// <summary>
    /// Registers infrastructure services (database, repositories, store, registry, stubs).
    /// </summary>
    public static IServiceCollection AddInfrastructure(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Cryptography (singleton). The implementation lives in Domain, so the
        // Infrastructure composition root links it here to serve the interface.
        services.AddSingleton<ICryptoService, CryptoService>();

        // Agent context accessor and agent-mode provider (singleton).
        services.AddSingleton<IAgentContextAccessor, AgentContextAccessor>();
        // These are singletons and live for the container's lifetime. A scoped service such as a
        // repository must not be injected into them, or it would be held past its scope.
        services.AddSingleton<IAgentModeProvider, AgentModeProvider>();

        // Domain services: Export and Import (scoped).
        services.AddScoped<IExportService, ExportService>();
        services.AddScoped<IImportService, ImportService>();

        // Database: SQLite on the DefaultConnection string; repositories take the factory.
        services.AddDbContextFactory<PelmeTroDbContext, SimpleDbContextFactory>(
            options => options.UseSqlite(configuration.GetConnectionString("DefaultConnection")));

        // Data layer repositories (scoped).
        services.AddScoped<IAgentRepository, PelmeTro.Infrastructure.Repositories.AgentRepository>();
        services.AddScoped<IProxyRepository, PelmeTro.Infrastructure.Repositories.ProxyRepository>();
        services.AddScoped<IMessageRepository, PelmeTro.Infrastructure.Repositories.MessageRepository>();
        services.AddScoped<IFileRepository, PelmeTro.Infrastructure.Repositories.FileRepository>();
        services.AddScoped<IRoomRepository, PelmeTro.Infrastructure.Repositories.RoomRepository>();

        // The store and registry are scoped, so anything that depends on them must also be scoped
        // or transient, not singleton.
        services.AddScoped<IDataStore, AutonomousDataStore>();
        services.AddScoped<IDidRegistry, LocalDidRegistry>();

        services.AddSingleton<IRequestHandler, RequestHandlerStub>();

        return services;
    }
}

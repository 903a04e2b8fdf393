/*
 * Implements IRequestHandler so that every call to HandleRequestAsync throws NotSupportedException
 * instead of producing an AgentRequestResult.
 */
using PelmeTro.Domain.Abstractions;
using PelmeTro.Domain.Models;

namespace PelmeTro.Infrastructure.Adapters;

/// <summary>
/// Временная заглушка <see cref="IRequestHandler"/>.
/// Маршрутизация остаётся на существующих HTTP-контроллерах.
/// </summary>
public sealed class RequestHandlerStub : IRequestHandler
{
    /// <summary>
    /// The throw happens at call time, before any Task exists, whatever request is passed.
    /// </summary>
    public Task<AgentRequestResult> HandleRequestAsync(IncomingRequest request, CancellationToken cancellationToken = default)
        => throw new NotSupportedException(
            "IRequestHandler.HandleRequestAsync: адаптер обработки входящих запросов ещё не реализован. " +
            "Маршрутизация остаётся на HTTP-контроллерах.");
}

using System.Linq.Expressions;
using PelmeTro.Domain.Entities;

namespace PelmeTro.Domain.Specifications.AgentSpecifications;

/// <summary>
/// The agent with the Id, with its proxies.
/// </summary>
public class ByIdWithProxies : ISpecification<Agent>
{
    private readonly Guid _id;

    public ByIdWithProxies(Guid id)
    {
        _id = id;
    }

    public Expression<Func<Agent, bool>> Criteria => a => a.Id == _id;

    public IReadOnlyList<Expression<Func<Agent, object>>> Includes => [a => a.Proxies];
}

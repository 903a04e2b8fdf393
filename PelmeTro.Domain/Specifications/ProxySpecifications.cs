/*
 * Holds three query objects for ProxyAgent rows. Each one stores its constructor arguments in
 * readonly fields and exposes them through an expression that SpecificationEvaluator can apply.
 * Only ByAgentId sets an order and a page; the other two keep the interface defaults of null, so
 * their matches come back unsorted and unpaged.
 */
using System.Linq.Expressions;
using PelmeTro.Domain.Entities;
using PelmeTro.Shared.Enums;

namespace PelmeTro.Domain.Specifications;

/// <summary>
/// Queries over an agent's proxy links.
/// </summary>
public static class ProxySpecifications
{
    /// <summary>An agent's proxies, oldest first, paged.</summary>
    public class ByAgentId : ISpecification<ProxyAgent>
    {
        private readonly Guid _agentId;
        private readonly int _skip;
        private readonly int _take;

        public ByAgentId(Guid agentId, int skip, int take)
        {
            _agentId = agentId;
            _skip = skip;
            _take = take;
        }

        public Expression<Func<ProxyAgent, bool>> Criteria => p => p.AgentId == _agentId;

        /// <summary>
        /// Ordering by CreatedAt before Skip and Take gives oldest-first pages: with skip 100 and
        /// take 100 the result is the 101st to 200th oldest links.
        /// </summary>
        public Expression<Func<ProxyAgent, object>>? OrderBy => p => p.CreatedAt;

        public int? Skip => _skip;

        public int? Take => _take;
    }

    /// <summary>The agent's proxy to the target URL.</summary>
    public class ByAgentAndTarget : ISpecification<ProxyAgent>
    {
        private readonly Guid _agentId;
        private readonly string _targetAgentUrl;

        public ByAgentAndTarget(Guid agentId, string targetAgentUrl)
        {
            _agentId = agentId;
            _targetAgentUrl = targetAgentUrl;
        }

        public Expression<Func<ProxyAgent, bool>> Criteria => p => p.AgentId == _agentId && p.AgentUrl == _targetAgentUrl;
    }

    /// <summary>The agent's proxies in the status.</summary>
    public class ByStatus : ISpecification<ProxyAgent>
    {
        private readonly Guid _agentId;
        private readonly ProxyStatus _status;

        public ByStatus(Guid agentId, ProxyStatus status)
        {
            _agentId = agentId;
            _status = status;
        }

        public Expression<Func<ProxyAgent, bool>> Criteria => p => p.AgentId == _agentId && p.Status == _status;
    }
}

using Microsoft.EntityFrameworkCore;

namespace PelmeTro.Domain.Specifications;

/// <summary>
/// Applies a specification to a query: filter, includes, order, then skip and take.
/// </summary>
public static class SpecificationEvaluator<T> where T : class
{
    public static IQueryable<T> GetQuery(IQueryable<T> inputQuery, ISpecification<T> specification)
    {
        var query = inputQuery.Where(specification.Criteria);
        query = specification.Includes.Aggregate(query, (current, include) => current.Include(include));
        if (specification.OrderBy != null) query = query.OrderBy(specification.OrderBy);
        if (specification.Skip != null) query = query.Skip(specification.Skip.Value);
        if (specification.Take != null) query = query.Take(specification.Take.Value);
        return query;
    }
}

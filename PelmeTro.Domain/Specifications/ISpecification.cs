using System.Linq.Expressions;

namespace PelmeTro.Domain.Specifications;

/// <summary>
/// A query over <typeparamref name="T"/>: filter, related data to include, order and page.
/// </summary>
public interface ISpecification<T>
{
    Expression<Func<T, bool>> Criteria { get; }

    IReadOnlyList<Expression<Func<T, object>>> Includes => [];

    Expression<Func<T, object>>? OrderBy => null;

    int? Skip => null;

    int? Take => null;
}

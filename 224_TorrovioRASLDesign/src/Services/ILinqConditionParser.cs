/*
 * Turns query text together with its named parameters into a RaltaRix ConditionCollection.
 */
namespace Torrovio.RASL.Design.Services;

using Torrovio.RaltaRix.Query;


/// <summary>
/// Parses LINQ-style query strings into RaltaRix <see cref="ConditionCollection"/> objects.
/// Used by <c>QueryVisitor</c> when translating <see cref="QuerySyntax"/> predicate clauses.
/// </summary>
public interface ILinqConditionParser {
	ConditionCollection Parse(string queryString, ParameterCollection parameters);
}

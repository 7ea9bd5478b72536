/*
 * Exposes the BodySyntax held by a syntax that has a body.
 */
namespace Torrovio.RASL.Syntax;

/// <summary>
/// Defines the contract for a container of body syntax
/// </summary>
public interface IBodyContainer
{
    BodySyntax Body { get; }
}

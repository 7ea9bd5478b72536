/*
 * Gives the value of a literal syntax node; the result may be null.
 */
namespace Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Syntax;

public interface ILiteralValueSyntaxProcessor {
	object? GetLiteralValue(Syntax syntax);
}

/*
 * Gives the data member name that a reference syntax node points to.
 */
namespace Torrovio.RASL.Design.SyntaxProcessors;

using Torrovio.RASL.Syntax;

public interface IDataReferenceSyntaxProcessor {
	string GetDataMemberName(Syntax syntax);
}

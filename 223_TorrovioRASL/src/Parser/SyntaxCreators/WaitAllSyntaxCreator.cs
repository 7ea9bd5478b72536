/*
 * Supplies the WaitAll keyword to BaseWaitSyntaxCreator and builds a WaitAllSyntax from the
 * parameter list and body it is given. All token matching happens in that base class.
 */
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(IWaitAllSyntaxCreator), ServiceType.BestEffort)]
// ReSharper disable once IdentifierTypo
public class WaitAllSyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseWaitSyntaxCreator<WaitAllSyntax>(syntaxFactory),
		IWaitAllSyntaxCreator
{
	protected internal override TokenType KeywordTokenType => TokenType.WaitAll;

	protected internal override BaseWaitSyntax CreateSyntax(
		ParameterListSyntax parameterList,
		BodySyntax bodySyntax
	) => new WaitAllSyntax(parameterList, bodySyntax);
}

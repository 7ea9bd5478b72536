/*
 * Parses a type proxy call: the TypeProxy keyword, a name, a type in angle brackets, one further
 * token, a method identifier and a parenthesised ParameterListSyntax, producing a TypeProxySyntax.
 * It declines under a ParameterDeclarationSyntax parent or when the first token is not TypeProxy.
 * The type between '<' and '>' is kept as raw text wrapped in an IdentifierSyntax and is not
 * parsed further.
 */
using System;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(ITypeProxySyntaxCreator), ServiceType.BestEffort)]
// ReSharper disable once IdentifierTypo
public class TypeProxySyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<TypeProxySyntax>(syntaxFactory),
		ITypeProxySyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		syntax = null;
		if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
		{
			return false;
		}

		var proxyToken = tokens.First();
		if (proxyToken.TokenType != TokenType.TypeProxy)
		{
			return false;
		}

		var nameToken = tokens.NextNonTrivia(proxyToken, out _);

		var typeTokens = tokens.Between(TokenType.LessThan, TokenType.GreaterThan);
		if (typeTokens == null || typeTokens.IsEmpty())
		{
			throw new SyntaxException("Type expected", nameToken.RightIndex);
		}

		// The next non-trivia token after the type is passed over without a check, and the method
		// name must follow it.
		var genericIdToken = tokens.NextNonTrivia(typeTokens.Last(), out _);

		var functionNameToken = tokens.NextNonTrivia(genericIdToken, out var functionTrivia);
		if (functionNameToken == null || functionNameToken.TokenType != TokenType.Identifier)
		{
			throw new SyntaxException("Identifier expected", proxyToken.RightIndex);
		}

		var methodName = (IdentifierSyntax)CreateChildSyntax(functionNameToken);

		var openParenthesis = tokens.NextNonTrivia(functionNameToken, out var methodTrivia);
		if (
			openParenthesis == null || openParenthesis.TokenType != TokenType.OpenParenthesis
		)
		{
			throw new SyntaxException(
				"Parameter list expected",
				functionNameToken.RightIndex
			);
		}

		// Everything from '(' to the end of the block is handed on, so the parameter list creator
		// requires the block to end at its last ')'.
		var parameterListTokens = tokens.AfterAndIncluding(openParenthesis);
		var parameterList =
			(ParameterListSyntax)CreateChildSyntax(parameterListTokens);

		var proxyMethodSyntax = new TypeProxySyntax(
			methodName,
			new IdentifierSyntax(typeTokens.ToString()),
			parameterList
		);

		// The trivia before the method name and before '(' is reattached so the original spacing
		// is kept.
		methodName.ReplaceLeadingTrivia(functionTrivia.ToString());
		parameterList.ReplaceLeadingTrivia(methodTrivia.ToString());

		syntax = proxyMethodSyntax;

		return true;
	}
}

/*
 * Provides shared parsing for top-level function-like declarations: a keyword, a name, a
 * parenthesised parameter list, an optional ':' identifier list, then a body. Subclasses supply
 * the keyword token type and build the concrete syntax from the parsed parts. It runs only
 * directly under an AutomationSyntax. Once the keyword matches, every later mismatch throws a
 * SyntaxException instead of returning false. The trivia found between the parts is put back onto
 * the resulting nodes so the declaration can be rendered with its original spacing.
 */
using System;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators;

public abstract class ParameterizedFunctionSyntaxCreator<T>(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<T>(syntaxFactory)
	where T : ParameterizedFunctionSyntax
{
	/// <summary>
	/// The token type that must open the block for this creator to apply.
	/// </summary>
	protected abstract TokenType KeywordTokenType { get; }

	/// <summary>
	/// Called once all parts are parsed. The returned syntax's Identifier, ParameterList and Body
	/// then receive the captured trivia.
	/// </summary>
	protected abstract ParameterizedFunctionSyntax CreateSyntax(
		IdentifierSyntax identifierSyntax,
		ParameterListDeclarationSyntax parameterListSyntax,
		IdentifierListSyntax? identifierList,
		BodySyntax bodySyntax
	);

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		syntax = null;

		// Uses an exact type comparison, so a subclass of AutomationSyntax as the parent is
		// rejected.
		if (parentSyntaxType != typeof(AutomationSyntax))
		{
			return false;
		}

		var keywordToken = tokens.First();
		if (keywordToken.TokenType != KeywordTokenType)
		{
			return false;
		}

		var nameToken = tokens.NextNonTrivia(keywordToken, out var nameLeadingTrivia);
		if (nameToken.TokenType != TokenType.Identifier)
		{
			throw new SyntaxException("Expected name.", nameToken.RightIndex);
		}

		var identifierSyntax = CreateChildSyntax(nameToken) as IdentifierSyntax;
		if (identifierSyntax == null)
		{
			throw new SyntaxException("Expected name.", nameToken.Index);
		}

		var openParenthesisToken = tokens.NextNonTrivia(nameToken, out var openParenLeadingTrivia);
		if (openParenthesisToken.TokenType != TokenType.OpenParenthesis)
		{
			throw new SyntaxException("Expected '('", nameToken.RightIndex);
		}

		// NextMatching pairs the '(' with its own ')', so nested parentheses do not end the list
		// early.
		var closeParenthesisToken = tokens.NextMatching(openParenthesisToken);

		if (closeParenthesisToken == null)
		{
			throw new SyntaxException("Expected ')'", openParenthesisToken.RightIndex);
		}

		// The block includes both parentheses, because the parameter list declaration creator
		// requires '(' as its first token and looks for the ')'.
		var parameterListTokens = tokens.BetweenAndIncluding(
			openParenthesisToken,
			closeParenthesisToken
		);

		var parameterListSyntax =
			CreateChildSyntax(parameterListTokens) as ParameterListDeclarationSyntax;

		if (parameterListSyntax == null)
		{
			throw new SyntaxException(
				"Expected parameter list syntax.",
				openParenthesisToken.RightIndex
			);
		}

		TokenBlock? identifierListLeadingTrivia = null;
		IdentifierListSyntax? identifierListSyntax = null;

		var tokensAfterClose = tokens.After(closeParenthesisToken);
		// The trivia right after ')' becomes the parameter list's trailing trivia. Whatever
		// remains must be non-empty, or there is no body.
		tokensAfterClose = tokensAfterClose.TrimTrivia(
			out var parameterListTrailingTrivia,
			out _
		);
		if (!tokensAfterClose.Any())
		{
			throw new SyntaxException("Expected body.", closeParenthesisToken.RightIndex);
		}

		// A ':' introduces an identifier list that runs up to the body's '{'. The tokens after the
		// colon are trimmed and parsed as an IdentifierListSyntax, and parsing resumes after the
		// last of them.
		if (tokensAfterClose.First().TokenType == TokenType.Colon)
		{
			var identifiersTokens = tokensAfterClose.BeforeNext(TokenType.OpenBrace);
			var t = identifiersTokens
				.After(tokensAfterClose.First())
				.TrimTrivia(out identifierListLeadingTrivia, out _);

			identifierListSyntax = CreateChildSyntax(t) as IdentifierListSyntax;
			tokensAfterClose = tokensAfterClose.After(t.Last());
		}

		tokensAfterClose = tokensAfterClose.TrimTrivia(out var bodyTrivia, out _);

		if (CreateChildSyntax(tokensAfterClose) is not BodySyntax bodySyntax)
		{
			throw new SyntaxException("Expected body.", tokensAfterClose.FirstIndex);
		}

		var syntaxResult = CreateSyntax(
			identifierSyntax,
			parameterListSyntax,
			identifierListSyntax,
			bodySyntax
		);

		syntaxResult.Identifier.ReplaceLeadingTrivia(nameLeadingTrivia.ToString());
		syntaxResult.ParameterList.ReplaceLeadingTrivia(openParenLeadingTrivia.ToString());
		syntaxResult.ParameterList.ReplaceTrailingTrivia(
			parameterListTrailingTrivia.ToString()
		);

		// The body's leading trivia and the identifier list's trivia are set only in the colon
		// case.
		if (identifierListSyntax != null)
		{
			syntaxResult.Body.ReplaceLeadingTrivia(bodyTrivia.ToString());
			identifierListSyntax.ReplaceLeadingTrivia(identifierListLeadingTrivia!.ToString());
		}

		syntax = syntaxResult;

		return true;
	}
}

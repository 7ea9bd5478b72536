using System;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(IToDoSyntaxCreator), ServiceType.BestEffort)]
// ReSharper disable once IdentifierTypo
public class ToDoSyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<ToDoSyntax>(syntaxFactory),
		IToDoSyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.High;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		syntax = null;
		if (parentSyntaxType != typeof(AutomationSyntax))
		{
			return false;
		}

		var todoToken = tokens.NonTrivia.First();
		if (todoToken.TokenType != TokenType.Todo)
		{
			return false;
		}

		var leadingTrivia = tokens.NextNonTrivia(todoToken, out var identifierTrivia);
		leadingTrivia.TokenType = TokenType.Identifier;
		leadingTrivia.Keyword = Keyword.None;
		leadingTrivia.IsKeyword = false;
		if (CreateChildSyntax(leadingTrivia) is not IdentifierSyntax nameSyntax)
		{
			throw new SyntaxException(
				"Expected identifier for todo statement.",
				leadingTrivia.Index
			);
		}

		// Uses the first '(' through ')' span in the whole block, found by token type rather than
		// by position. An empty result means one of the two is missing.
		var parameterListTokens = tokens.BetweenAndIncluding(
			TokenType.OpenParenthesis,
			TokenType.CloseParenthesis
		);
		if (parameterListTokens.IsEmpty())
		{
			throw new SyntaxException(
				"Expected '(' and ')'",
				leadingTrivia.Index + leadingTrivia.Length
			);
		}

		var parameterListToken = parameterListTokens.First();
		if (
			CreateChildSyntax(parameterListTokens) is not ParameterListDeclarationSyntax parameterListSyntax
		)
		{
			throw new SyntaxException(
				"Expected parameter list for todo statement.",
				parameterListToken.Index
			);
		}

		// The '[' through ']' span is likewise found by token type anywhere in the block.
		var initializerTokens = tokens.BetweenAndIncluding(
			TokenType.OpenBracket,
			TokenType.CloseBracket
		);
		if (initializerTokens.IsEmpty())
		{
			throw new SyntaxException(
				"Expected '[' and ']'",
				parameterListTokens.FirstIndex + parameterListTokens.Count
			);
		}

		var initializerToken = initializerTokens.First();
		if (
			CreateChildSyntax(initializerTokens) is not InitializerSyntax initializerSyntax
		)
		{
			throw new SyntaxException(
				"Expected initializer for todo statement.",
				initializerToken.Index
			);
		}

		syntax = new ToDoSyntax(nameSyntax, parameterListSyntax, initializerSyntax);

		return true;
	}
}

/*
 * Parses a useKey statement: the UseKey keyword, a parenthesised target that must parse as an
 * identifier or a method invocation, and a braced body whose statements must all be assignments.
 * The body statements are parsed as a list with CreateChildSyntaxList and stored in a new
 * BodySyntax. A trailing semicolon part is stripped from each statement node first. Any structural
 * mismatch after the keyword throws a SyntaxException.
 */
using System;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(IUseKeySyntaxCreator), ServiceType.BestEffort)]
// ReSharper disable once IdentifierTypo
public class UseKeySyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<UseKeySyntax>(syntaxFactory),
		IUseKeySyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.High;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		syntax = null;
		var useKeyToken = tokens.First();
		if (useKeyToken.TokenType != TokenType.UseKey)
		{
			return false;
		}

		// Trivia after the keyword is skipped, so both "useKey (x)" and "useKey(x)" match.
		var afterClause = tokens.After(useKeyToken).TrimLeadingTrivia(out _);

		var openParen = afterClause.First();
		if (openParen is not { TokenType: TokenType.OpenParenthesis })
		{
			throw new SyntaxException("Expected ( after useKey", useKeyToken.Index);
		}

		// NextMatching pairs the parentheses, so a method invocation target can contain
		// parentheses of its own.
		var closeParen = afterClause.NextMatching(openParen);
		if (closeParen == null)
		{
			throw new SyntaxException("Expected ) for useKey target identifier", openParen.Index);
		}

		var targetTokens = afterClause.Between(openParen, closeParen).TrimTrivia();
		var targetSyntax = CreateChildSyntax(targetTokens);

		if (targetSyntax is not IdentifierSyntax and not MethodInvokeSyntax)
		{
			throw new SyntaxException(
				"Expected target identifier or method invocation in useKey",
				targetTokens.FirstIndex
			);
		}

		var bodyTokens = afterClause.After(closeParen).TrimLeadingTrivia(out _);
		var openBrace = bodyTokens.First();
		if (openBrace is not { TokenType: TokenType.OpenBrace })
		{
			throw new SyntaxException("Expected { after useKey target", closeParen.Index);
		}

		var closeBrace = bodyTokens.NextMatching(openBrace);
		if (closeBrace == null)
		{
			throw new SyntaxException("Expected }", openBrace.Index);
		}

		var contentTokens = bodyTokens.Between(openBrace, closeBrace);
		var body = new BodySyntax(false);

		if (contentTokens.NonTrivia.Any())
		{
			var childSyntaxes = CreateChildSyntaxList(contentTokens);
			foreach (var stmt in childSyntaxes)
			{
				if (stmt is SyntaxNode node)
				{
					// The semicolon is removed from any SyntaxNode statement before the assignment
					// check.
					var lastPart = node.SyntaxParts.LastOrDefault();
					if (lastPart is SemiColonToken)
					{
						node.SyntaxParts.RemoveAt(node.SyntaxParts.Count - 1);
					}
				}

				// The error reports the start of the body content, not the position of the
				// offending statement.
				if (stmt is not AssignmentSyntax)
				{
					throw new SyntaxException(
						"Expected assignment in useKey body",
						contentTokens.FirstIndex
					);
				}

				body.SyntaxParts.Add(stmt);
			}
		}

		syntax = new UseKeySyntax(targetSyntax, body);
		return true;
	}
}

/*
 * Parses switch, string switch and decision statements: the keyword, a parenthesised
 * ParameterListSyntax, an optional initializer, then a braced body of case or default clauses. It
 * does not apply directly under an AutomationSyntax or a ParameterDeclarationSyntax. The keyword
 * chooses among SwitchSyntax, StringSwitchSyntax and DecisionSyntax, all built from the same
 * parts. Case clauses are cut off one at a time by matching braces, parsed through
 * CreateChildSyntax and appended to the body, and the trivia around each is reattached.
 */
using System;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(ISwitchSyntaxCreator), ServiceType.BestEffort)]
// ReSharper disable once IdentifierTypo
public class SwitchSyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<BaseSwitchSyntax>(syntaxFactory),
		ISwitchSyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		syntax = null;
		if (
			parentSyntaxType == typeof(AutomationSyntax)
			|| parentSyntaxType == typeof(ParameterDeclarationSyntax)
		)
		{
			return false;
		}

		var keywordToken = tokens.First();
		if (
			keywordToken.TokenType != TokenType.Switch
			&& keywordToken.TokenType != TokenType.StringSwitch
			&& keywordToken.TokenType != TokenType.Decision
		)
		{
			return false;
		}

		var openParenthesis = tokens.NextNonTrivia(keywordToken, out var leadingTrivia);
		if (openParenthesis.TokenType != TokenType.OpenParenthesis)
		{
			throw new SyntaxException("Expected '('", keywordToken.RightIndex);
		}

		var closeParenthesis = tokens.NextMatching(openParenthesis);
		if (closeParenthesis == null)
		{
			throw new SyntaxException("Expected ')'", openParenthesis.RightIndex);
		}

		var parameterTokens = tokens.BetweenAndIncluding(openParenthesis, closeParenthesis);

		if (
			CreateChildSyntax(parameterTokens) is not ParameterListSyntax parameterListSyntax
		)
		{
			throw new SyntaxException(
				"Expected parameter list.",
				parameterTokens.FirstIndex
			);
		}

		var afterClosing = tokens.After(closeParenthesis);
		// TryCreateInitializer returns the remaining tokens through afterClosing, along with the
		// trivia that follows the initializer. When it returns null, no initializer is inserted.
		var initializerSyntax = TryCreateInitializer(
			afterClosing,
			out afterClosing,
			out var initializerTrailingTrivia
		);

		afterClosing = afterClosing.TrimLeadingTrivia(out var switchBodyLeadingTrivia);
		// closeBraceToken must be the opening '{' of the switch body.
		var closeBraceToken = afterClosing.First();
		if (closeBraceToken.TokenType != TokenType.OpenBrace)
		{
			throw new SyntaxException("Expected {", closeBraceToken.Index);
		}

		// The body is taken to end at the block's last token, which must be '}', so the block
		// passed in must end exactly at the switch.
		var lastToken = tokens.Last();
		if (lastToken.TokenType != TokenType.CloseBrace)
		{
			throw new SyntaxException("Expected }", lastToken.Index);
		}

		var bodyTokens = afterClosing.Between(closeBraceToken, lastToken);

		BaseSwitchSyntax switchSyntax;
		if (keywordToken.TokenType == TokenType.Switch)
		{
			switchSyntax = new SwitchSyntax(parameterListSyntax);
		}
		else if (keywordToken.TokenType == TokenType.StringSwitch)
		{
			switchSyntax = new StringSwitchSyntax(parameterListSyntax);
		}
		else
		{
			switchSyntax = new DecisionSyntax(parameterListSyntax);
		}

		if (initializerSyntax != null)
		{
			// The initializer and its trailing trivia are inserted after the parameter list in the
			// syntax parts.
			switchSyntax.SyntaxParts.InsertAfter(
				switchSyntax.ParameterList,
				new SyntaxTrivia(initializerTrailingTrivia.ToString()),
				initializerSyntax
			);
		}

		SyntaxNode? lastNode = null;
		var remainingTokens = bodyTokens;
		// Each pass consumes one clause: from the first non-trivia case or default token through
		// the '}' that matches that clause's first '{'. For "case 1 { a } default { b }", the
		// first pass takes "case 1 { a }" and leaves " default { b }". The loop stops at the first
		// token that is not case or default, or when a clause has no '{'.
		while (remainingTokens != null && remainingTokens.Any())
		{
			var firstBodyToken = remainingTokens.NonTrivia.FirstOrDefault();
			if (
				firstBodyToken == null
				|| firstBodyToken.TokenType != TokenType.Case
					&& firstBodyToken.TokenType != TokenType.Default
			)
			{
				break;
			}

			var openBraceToken = remainingTokens.Next(
				firstBodyToken,
				TokenType.OpenBrace
			);
			if (openBraceToken is not { TokenType: TokenType.OpenBrace })
			{
				break;
			}

			var caseCloseBraceToken = remainingTokens.NextMatching(openBraceToken);
			if (caseCloseBraceToken == null)
			{
				throw new SyntaxException("Expected }", openBraceToken.RightIndex);
			}
			var caseTokens = remainingTokens.BeforeAndIncluding(caseCloseBraceToken);

			remainingTokens = remainingTokens.After(caseCloseBraceToken);

			caseTokens = caseTokens.TrimTrivia(out var caseLeadingTrivia, out var caseTrailingTrivia);

			if (CreateChildSyntax(caseTokens) is not SyntaxNode childSyntax)
			{
				throw new ApplicationException("Did not create case syntax");
			}

			switchSyntax.Body.Add(childSyntax, 1, true);

			if (caseLeadingTrivia != null)
			{
				childSyntax.ReplaceLeadingTrivia(caseLeadingTrivia.ToString());
			}

			if (caseTrailingTrivia != null)
			{
				childSyntax.ReplaceTrailingTrivia(caseTrailingTrivia.ToString());
			}

			lastNode = childSyntax;
		}

		// Whatever tokens remain after the last parsed clause become its trailing trivia,
		// including any text that stopped the loop.
		if (lastNode != null && remainingTokens != null)
		{
			lastNode.ReplaceTrailingTrivia(remainingTokens.ToString());
		}

		switchSyntax.ParameterList.ReplaceLeadingTrivia(leadingTrivia.ToString());
		switchSyntax.Body.ReplaceLeadingTrivia(switchBodyLeadingTrivia.ToString());

		syntax = switchSyntax;
		return true;
	}
}

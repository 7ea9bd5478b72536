/*
 * Parses a parenthesised argument list into a ParameterListSyntax for any parent except
 * EntryPointSyntax or LabelSyntax, and only when the block ends at its last ')', ignoring trivia.
 * SplitIgnoringParentheses cuts the text between the outer parentheses at top-level commas, so
 * nested calls keep their own commas. SplitCommentBlocks then cuts each piece so that comment
 * blocks and the parameter become separate blocks. Every non-empty block goes through
 * CreateChildSyntax. Comment blocks are collected and attached to the parameter of the same piece,
 * and pieces that hold only comments produce no parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(IParameterListSyntaxCreator), ServiceType.BestEffort)]
// ReSharper disable once IdentifierTypo
public class ParameterListSyntaxCreator(ISyntaxFactory syntaxCreator)
	: BaseSyntaxCreator<ParameterListSyntax>(syntaxCreator),
		IParameterListSyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		syntax = null;
		var openParenthesisToken = tokens.First();
		if (openParenthesisToken.TokenType != TokenType.OpenParenthesis)
		{
			return false;
		}

		if (typeof(EntryPointSyntax).IsAssignableFrom(parentSyntaxType))
		{
			return false;
		}

		if (typeof(LabelSyntax).IsAssignableFrom(parentSyntaxType))
		{
			return false;
		}

		// Uses the last ')' in the block, so for "(f(a), b)" the outer closing parenthesis is
		// chosen, not the one after a.
		var closeParenthesisToken = tokens.LastOrDefault(t =>
			t.TokenType == TokenType.CloseParenthesis
		);
		if (closeParenthesisToken == null)
		{
			throw new SyntaxException("Expected ')'", openParenthesisToken.RightIndex);
		}

		// If anything other than trivia follows that ')', as in "(a) + b", the block is not a bare
		// parameter list and is left for another creator.
		if (tokens.NonTrivia.LastOrDefault() != closeParenthesisToken)
		{
			return false;
		}

		var tokensBetween = tokens.Between(openParenthesisToken, closeParenthesisToken);
		var tokenBlocks = SplitIgnoringParentheses(tokensBetween);
		var parameterListSyntax = new ParameterListSyntax();
		foreach (var blockWithCommentBlocks in tokenBlocks)
		{
			var blocksWithoutCommentBlocks = SplitCommentBlocks(blockWithCommentBlocks);
			var attachedCommentBlocks = new List<CommentBlockSyntax>();
			Syntax.Syntax? parameterSyntax = null;
			foreach (var parameterTokens in blocksWithoutCommentBlocks)
			{
				// Surrounding trivia is dropped here and is not kept on the parameter syntax.
				var trimmedTokens = parameterTokens.TrimTrivia(out var _, out var _);
				if (trimmedTokens.IsEmpty())
				{
					continue;
				}

				var childSyntax = CreateChildSyntax(trimmedTokens);
				if (childSyntax == null)
				{
					throw new SyntaxException(
						"Expected parameter declaration syntax.",
						parameterTokens.First().Index
					);
				}

				if (childSyntax is CommentBlockSyntax commentBlockSyntax)
				{
					attachedCommentBlocks.Add(commentBlockSyntax);
					continue;
				}

				// If a piece holds more than one non-comment block, only the last one is kept as
				// the parameter.
				parameterSyntax = childSyntax;
			}

			// A piece with only comments or whitespace, such as the empty piece after a trailing
			// comma, adds no parameter.
			if (parameterSyntax == null)
			{
				continue;
			}

			parameterListSyntax.AddParameter(
				parameterSyntax,
				attachedCommentBlocks.Any() ? attachedCommentBlocks : null
			);
		}

		syntax = parameterListSyntax;
		return true;
	}

	/// <summary>
	/// Splits on commas only at nesting depth zero, so tokens inside nested parentheses stay
	/// together. For "a, f(b, c)" the depth rises to 1 at '(' and the inner comma is kept, giving
	/// the blocks "a" and " f(b, c)". The commas themselves are dropped. A final segment is added
	/// only if it is non-empty, so "a," yields a single block.
	/// </summary>
	private IEnumerable<TokenBlock> SplitIgnoringParentheses(TokenBlock paramListTokens)
	{
		var result = new List<TokenBlock>();
		var currentTokens = new List<Token>();
		var parenCount = 0;
		foreach (var token in paramListTokens)
		{
			if (token.TokenType == TokenType.OpenParenthesis)
			{
				parenCount++;
			}
			else if (token.TokenType == TokenType.CloseParenthesis)
			{
				parenCount--;
			}

			if (token.TokenType == TokenType.Comma && parenCount == 0)
			{
				result.Add(new TokenBlock(currentTokens));
				currentTokens = [];
			}
			else
			{
				currentTokens.Add(token);
			}
		}

		if (currentTokens.Any())
		{
			result.Add(new TokenBlock(currentTokens));
		}

		return result;
	}

	/// <summary>
	/// Puts each top-level comment block, from its begin token through its end token, into a
	/// TokenBlock of its own, and keeps the surrounding tokens as separate blocks in their original
	/// order. Comment markers inside nested parentheses are not treated as boundaries. A comment
	/// block that never ends is returned together with every token after it as one final block.
	/// </summary>
	private IEnumerable<TokenBlock> SplitCommentBlocks(TokenBlock tokens)
	{
		var result = new List<TokenBlock>();
		var currentTokens = new List<Token>();
		var currentlyInCommentBlock = false;
		var parenCount = 0;
		foreach (var token in tokens)
		{
			if (token.TokenType == TokenType.OpenParenthesis)
			{
				parenCount++;
			}
			else if (token.TokenType == TokenType.CloseParenthesis)
			{
				parenCount--;
			}

			if (token.TokenType == TokenType.BeginCommentBlock && parenCount == 0)
			{
				// Flushes the tokens gathered before the comment so they form their own block.
				if (currentTokens.Any())
				{
					result.Add(new TokenBlock(currentTokens));
					currentTokens = [];
				}

				currentlyInCommentBlock = true;
				currentTokens.Add(token);
			}
			else if (token.TokenType == TokenType.EndCommentBlock & currentlyInCommentBlock && parenCount == 0)
			{
				currentTokens.Add(token);

				result.Add(new TokenBlock(currentTokens));

				currentTokens = [];
				currentlyInCommentBlock = false;
			}
			else if (currentlyInCommentBlock && parenCount == 0)
			{
				currentTokens.Add(token);
			}
			else
			{
				currentTokens.Add(token);
			}
		}

		if (currentTokens.Any())
		{
			result.Add(new TokenBlock(currentTokens));
		}

		return result;
	}
}

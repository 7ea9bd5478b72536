/*
 * Shared parsing for constructs written as a keyword, a parenthesized parameter list, an optional
 * initializer and then a body. TryCreateInternal checks that the block opens with the subclass's
 * KeywordTokenType followed by an open parenthesis. It parses the list and the body through
 * CreateChildSyntax and passes both to the subclass's CreateSyntax, then moves the trimmed trivia
 * back onto each part. Once the keyword and parenthesis match, a missing piece throws
 * SyntaxException instead of returning false.
 */
using System;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
	public abstract class BaseBranchingSyntaxCreator<T> : BaseSyntaxCreator<T> where T : BaseBranchingSyntax
	{
		public abstract TokenType KeywordTokenType { get; }
		public abstract BaseBranchingSyntax CreateSyntax(ParameterListSyntax inputList, BodySyntax body);

		protected BaseBranchingSyntaxCreator(ISyntaxFactory syntaxFactory) : base(syntaxFactory)
		{
		}

		public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

		protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
		{
			syntax = null;

			// Declines when the parent is a parameter declaration, whatever the tokens are.
			if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
			{
				return false;
			}

			// The block must be non-empty, and the keyword must be its very first token with no
			// trivia before it.
			var nctToken = tokens.First();
			if (nctToken.TokenType != KeywordTokenType)
			{
				return false;
			}

			var openParenToken = tokens.NextNonTrivia(nctToken, out var leadingTrivia);
			if (openParenToken.TokenType != TokenType.OpenParenthesis)
			{
				return false;
			}

			var closeParenToken = tokens.NextMatching(openParenToken);
			if (closeParenToken == null)
			{
				throw new SyntaxException("Expected ')'", openParenToken.RightIndex);
			}

			// The parentheses are included so the child creator receives a complete parameter
			// list.
			var parameterTokens = tokens.BetweenAndIncluding(openParenToken, closeParenToken);
			var inputList = CreateChildSyntax(parameterTokens) as ParameterListSyntax;
			if (inputList == null)
			{
				throw new SyntaxException("Expected parameter list syntax.", openParenToken.Index);
			}

			var postParenTokens = tokens.After(closeParenToken);
			// When an initializer is found, postParenTokens is replaced by the tokens that follow
			// it, so only the body remains to parse.
			var initializerSyntax = TryCreateInitializer(postParenTokens, out postParenTokens, out var postInitializerLeadingTrivia);
			var bodyTokens = postParenTokens.TrimTrivia(out var bodyLeadingTrivia, out var bodyTrailingTrivia);
			var body = CreateChildSyntax(bodyTokens) as BodySyntax;
			if (body == null)
			{
				throw new SyntaxException("Expected body syntax.", bodyTokens.FirstIndex);
			}

			var branchingSyntax = CreateSyntax(inputList, body);
			if (initializerSyntax != null)
			{
				// The initializer and its leading trivia are spliced into SyntaxParts directly
				// after Inputs, ahead of the body.
				branchingSyntax.SyntaxParts.InsertAfter(branchingSyntax.Inputs, new Syntax.Syntax[] { new SyntaxTrivia(postInitializerLeadingTrivia.ToString()), initializerSyntax });
			}
			branchingSyntax.Inputs.ReplaceLeadingTrivia(leadingTrivia.ToString());
			branchingSyntax.Body.ReplaceLeadingTrivia(bodyLeadingTrivia.ToString());
			branchingSyntax.Body.ReplaceTrailingTrivia(bodyTrailingTrivia.ToString());
			syntax = branchingSyntax;
			return true;
		}
	}
}

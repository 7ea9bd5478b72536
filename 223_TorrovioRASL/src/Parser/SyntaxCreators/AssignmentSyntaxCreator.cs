/*
 * Builds an AssignmentSyntax from a token block that holds an Assign token. Tokens before the
 * first Assign become the left child. Tokens after it are split into comment blocks and expression
 * runs, and each run is parsed through CreateChildSyntax. Comments are kept as a list on the
 * syntax, and the remaining expression becomes the right child. Trivia trimmed from around the
 * operator is put back on the new nodes, so surrounding whitespace stays with the syntax.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
	[Service(typeof(IAssignmentSyntaxCreator))]
	public class AssignmentSyntaxCreator : BaseSyntaxCreator<AssignmentSyntax>, IAssignmentSyntaxCreator
	{
		public AssignmentSyntaxCreator(ISyntaxFactory syntaxFactory) : base(syntaxFactory)
		{
		}

		public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Low;

		protected internal override bool TryCreateInternal(TokenBlock tokens, System.Type parentSyntaxType, out Syntax.Syntax syntax)
		{
			syntax = null;

			// Only the first Assign counts, so for a = b = c the left side is a and the right side
			// is the tokens b = c.
			var assignmentToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.Assign);
			if (assignmentToken == null)
			{
				return false;
			}

			TokenBlock postAssignmentLeadingTrivia;
			var beforeTokens = tokens.Before(assignmentToken);
			// The trivia after the left expression is kept so it can become the operator's leading
			// trivia further down.
			var preAssignmentTokens = beforeTokens.TrimTrivia(out _, out postAssignmentLeadingTrivia);
			var leftChild = CreateChildSyntax(preAssignmentTokens);
			
			var afterTokens = tokens.After(assignmentToken);
			var postAssignmentTokens = afterTokens.TrimTrivia(out var preCommentTrivia, out _);

			var tokenBlocks = SplitCommentBlocks(postAssignmentTokens);
			var comments = new List<CommentBlockSyntax>();
			Syntax.Syntax rightChild = null;
			// Each non-comment run replaces rightChild, so when more than one appears the last one
			// is used.
			foreach (var collectionType in tokenBlocks)
			{
				var collectionTokens = collectionType.TrimTrivia(out _, out _);
				if (collectionTokens.IsEmpty())
				{
					continue;
				}

				var child = CreateChildSyntax(collectionTokens);
				if (child == null)
				{
					throw new SyntaxException("Expected right-hand side expression in assignment.", collectionType.First().Index);
				}

				if (child is CommentBlockSyntax commentBlock)
				{
					comments.Add(commentBlock);
				}
				else
				{
					rightChild = child;
				}
			}

			// Reached when the right side is empty or holds only comments.
			if (rightChild == null)
			{
				throw new SyntaxException("Expected right-hand side expression in assignment.", assignmentToken.RightIndex);
			}

			var assignmentSyntax = new AssignmentSyntax(leftChild, rightChild, comments.Any() ? comments : null);
			assignmentSyntax.AssignmentToken.ReplaceLeadingTrivia(postAssignmentLeadingTrivia.ToString());
			// The trivia between the operator and the right side goes to the first comment if
			// there is one, otherwise to the right expression.
			if (comments.Any())
			{
				comments[0].ReplaceLeadingTrivia(preCommentTrivia.ToString());
			}
			else
			{
				assignmentSyntax.Right.ReplaceLeadingTrivia(preCommentTrivia.ToString());
			}

			syntax = assignmentSyntax;
			return true;
		}

		private IEnumerable<TokenBlock> SplitCommentBlocks(TokenBlock tokens)
		{
			var collectionTypes = new List<TokenBlock>();
			var tokenBlockTokens = new List<Token>();
			var inBeginCommentBlock = false;
			foreach (var token in tokens)
			{
				if (token.TokenType == TokenType.BeginCommentBlock)
				{
					if (tokenBlockTokens.Any())
					{
						collectionTypes.Add(new TokenBlock(tokenBlockTokens));
						tokenBlockTokens = new List<Token>();
					}
					inBeginCommentBlock = true;
					tokenBlockTokens.Add(token);
				}
				else if (token.TokenType == TokenType.EndCommentBlock)
				{
					tokenBlockTokens.Add(token);
					collectionTypes.Add(new TokenBlock(tokenBlockTokens));
					tokenBlockTokens = new List<Token>();
					inBeginCommentBlock = false;
				}
				else if (inBeginCommentBlock)
				{
					tokenBlockTokens.Add(token);
				}
				else
				{
					tokenBlockTokens.Add(token);
				}
			}

			if (tokenBlockTokens.Any())
			{
				collectionTypes.Add(new TokenBlock(tokenBlockTokens));
			}

			return collectionTypes;
		}
	}
}

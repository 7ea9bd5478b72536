/*
 * A read-only view over a token list that the parser slices into sub-blocks. Most slicing methods
 * compare Token.Index rather than list position, so they assume tokens are ordered by Index with
 * no duplicates. Each slice is a new TokenBlock, but some results wrap this block's own list
 * instead of a copy. The NonTrivia view is cached, and only the Append methods reset that cache.
 * ToString joins the token values, which turns a trivia block back into its source text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace Torrovio.RASL.Parser
{
	[DebuggerDisplay("{ToString()}")]
	public class TokenBlock : ReadOnlyCollection<Token>
	{
		private readonly IList<Token> mTokens;

		public TokenBlock(IList<Token> tokens) : base(tokens)
		{
			mTokens = tokens;
		}
		
		/// <summary>
		/// Both return -1 for an empty block.
		/// </summary>
		public int FirstIndex => mTokens.FirstOrDefault()?.Index ?? -1;
		public int RightIndex => mTokens.LastOrDefault()?.RightIndex ?? -1;

		public TokenBlock NonTrivia
		{
			get
			{
				if (mNonTrivia == null)
				{
					mNonTrivia = new TokenBlock(mTokens.Where(t => !t.IsTrivia).ToArray());
				}

				return mNonTrivia;
			}
		}
		private TokenBlock mNonTrivia;

		/// <summary>
		/// Adds go into the list passed to the constructor, which the base collection also wraps.
		/// Blocks built over arrays, as most slices are, throw NotSupportedException here, because
		/// an array cannot grow.
		/// </summary>
		public void Append(Token token)
		{
			mTokens.Add(token);
			mNonTrivia = null;
		}

		public void Append(TokenBlock tokenBlock)
		{
			foreach (var token in tokenBlock)
			{
				mTokens.Add(token);
			}
			mNonTrivia = null;
		}

		public bool IsEmpty()
		{
			return mTokens.Count == 0;
		}

		public TokenBlock GetLeadingTrivia()
		{
			// An empty or all-trivia block is returned whole as leading trivia, over the same
			// list. GetTrailingTrivia and GetLastNonTrivia do the same.
			if (NonTrivia.IsEmpty())
			{
				return new TokenBlock(mTokens);
			}

			var firstToken = NonTrivia.First();
			return new TokenBlock(mTokens.Where(t => t.Index < firstToken.Index).ToList());
		}

		/// <summary>
		/// Walks backward from the list position of token and collects the unbroken run of trivia
		/// directly before it. For [a, sp, nl, b] and b it returns [sp, nl]. A token not in the
		/// block gives IndexOf -1, the loop never runs, and the result is empty.
		/// </summary>
		public TokenBlock GetLeadingTrivia(Token token)
		{
			if (NonTrivia.IsEmpty())
			{
				return new TokenBlock(mTokens);
			}

			var tokenIndex = mTokens.IndexOf(token);
			var leadingTrivia = new List<Token>();
			for (int i = tokenIndex; i >= 1; i--)
			{
				if (tokenIndex < 0)
				{
					break;
				}

				var lToken = mTokens[i - 1];
				if (!lToken.IsTrivia)
				{
					break;
				}

				leadingTrivia.Insert(0, lToken);
			}
			return new TokenBlock(leadingTrivia);
		}

		public TokenBlock GetTrailingTrivia()
		{
			if (NonTrivia.IsEmpty())
			{
				return new TokenBlock(mTokens);
			}

			var lastToken = NonTrivia.Last();
			return new TokenBlock(mTokens.Where(t => t.Index > lastToken.Index).ToList());
		}

		public TokenBlock GetLastNonTrivia()
		{
			if (NonTrivia.IsEmpty())
			{
				return new TokenBlock(mTokens);
			}

			var lastToken = NonTrivia.Last();
			// Keeps everything up to and including the last non-trivia token, which drops only the
			// trailing trivia.
			return new TokenBlock(mTokens.Where(t => t.Index <= lastToken.Index).ToList());
		}
		
		public TokenBlock Between(Token firstToken, Token lastToken)
		{
			// Excludes both end tokens. Only Index values are compared, so the end tokens need not
			// belong to this block.
			var tokens = mTokens.Where(t => t.Index > firstToken.Index && t.Index < lastToken.Index);
			return new TokenBlock(tokens.ToArray());
		}

		public TokenBlock BetweenAndIncluding(Token firstToken, Token lastToken)
		{
			var tokens = mTokens.Where(t => t.Index >= firstToken.Index && t.Index <= lastToken.Index);
			return new TokenBlock(tokens.ToArray());
		}

		public TokenBlock Before(Token token)
		{
			return new TokenBlock(mTokens.Where(t => t.Index < token.Index).ToArray());
		}

		public TokenBlock BeforeAndIncluding(Token token)
		{
			return new TokenBlock(mTokens.Where(t => t.Index <= token.Index).ToArray());
		}

		public TokenBlock BeforeNext(TokenType tokenType)
		{
			var token = mTokens.FirstOrDefault(t => t.TokenType == tokenType);
			if (token == null)
			{
				// With no token of that type, the whole list is wrapped, not copied.
				return new TokenBlock(mTokens);
			}

			return new TokenBlock(mTokens.Where(t => t.Index < token.Index).ToArray());
		}

		public TokenBlock After(Token token)
		{
			return new TokenBlock(mTokens.Where(t => t.Index > token.Index).ToArray());
		}

		public TokenBlock AfterAndIncluding(Token token)
		{
			return new TokenBlock(mTokens.Where(t => t.Index >= token.Index).ToArray());
		}

		public Token Next(Token startingToken)
		{
			return mTokens.FirstOrDefault(t => t.Index > startingToken.Index);
		}

		public Token Next(Token startingToken, TokenType tokenType)
		{
			return mTokens.FirstOrDefault(t => t.Index > startingToken.Index && t.TokenType == tokenType);
		}

		public Token NextNonTrivia(Token token, out TokenBlock leadingTrivia)
		{
			var foundToken = mTokens.FirstOrDefault(t => t.Index > token.Index && !t.IsTrivia);
			if (foundToken == null)
			{
				leadingTrivia = new TokenBlock(new Token[0]);
				return null;
			}

			leadingTrivia = Between(token, foundToken);
			return foundToken;
		}

		/// <summary>
		/// Tracks nesting from startingToken: each opener of the same type adds one and each
		/// matching closer subtracts one. It returns the closer that brings the count back to zero.
		/// For ( a ( b ) ) starting at the first (, the count runs 1, 1, 2, 2, 1, 0 and the last )
		/// is returned. Other token types, or no match, give null.
		/// </summary>
		public Token NextMatching(Token startingToken)
		{
			TokenType matchingTokenType;
			switch (startingToken.TokenType)
			{
				case TokenType.OpenBrace:
					matchingTokenType = TokenType.CloseBrace;
					break;
				case TokenType.OpenParenthesis:
					matchingTokenType = TokenType.CloseParenthesis;
					break;
				case TokenType.OpenBracket:
					matchingTokenType = TokenType.CloseBracket;
					break;
				default:
					return null;
			}

			var count = 0;
			var startIndex = mTokens.IndexOf(startingToken);
			for (int i = startIndex; i < mTokens.Count; i++)
			{
				var token = mTokens[i];
				if (token.TokenType == startingToken.TokenType)
				{
					count++;
				}
				else if (token.TokenType == matchingTokenType)
				{
					count--;
				}

				if (count == 0)
				{
					return token;
				}
			}

			return null;
		}

		public TokenBlock TrimTrivia()
		{
			if (NonTrivia.IsEmpty())
			{
				return new TokenBlock(new Token[0]);
			}

			return BetweenAndIncluding(NonTrivia.First(), NonTrivia.Last());
		}

		/// <summary>
		/// An all-trivia block becomes the leading trivia, and the result is empty.
		/// </summary>
		public TokenBlock TrimLeadingTrivia(out TokenBlock leadingTrivia)
		{
			if (NonTrivia.IsEmpty())
			{
				leadingTrivia = new TokenBlock(mTokens);
				return new TokenBlock(new Token[0]);
			}

			leadingTrivia = new TokenBlock(mTokens.Where(t => t.Index < NonTrivia.FirstIndex).ToList());
			return BetweenAndIncluding(NonTrivia.First(), this.Last());
		}

		public TokenBlock TrimTrailingTrivia(out TokenBlock trailingTrivia)
		{
			if (NonTrivia.IsEmpty())
			{
				trailingTrivia = new TokenBlock(mTokens);
				return new TokenBlock(new Token[0]);
			}
			
			trailingTrivia = new TokenBlock(mTokens.Where(t => t.Index > NonTrivia.Last().Index ).ToList());
			// With no trailing trivia, the result wraps the same list rather than a copy.
			if (trailingTrivia.IsEmpty())
			{
				return new TokenBlock(mTokens);
			}

			return Before(trailingTrivia.First());
		}

		/// <summary>
		/// For [sp, a, b, nl] this returns [a, b] with leading [sp] and trailing [nl]. An
		/// all-trivia block gives an empty result, the whole block as leading trivia and an empty
		/// trailing block.
		/// </summary>
		public TokenBlock TrimTrivia(out TokenBlock leadingTrivia, out TokenBlock trailingTrivia)
		{
			if (IsEmpty())
			{
				leadingTrivia = new TokenBlock(new Token[0]);
				trailingTrivia = new TokenBlock(new Token[0]);
				return new TokenBlock(new Token[0]);
			}

			var tokens = this.TrimLeadingTrivia(out leadingTrivia);
			return tokens.TrimTrailingTrivia(out trailingTrivia);
		}

		/// <summary>
		/// Spans from the first startTokenType token to the last endTokenType token. For f(a)(b)
		/// split on parentheses it yields a)(b, not just the first group. Either type missing gives
		/// an empty block.
		/// </summary>
		public TokenBlock Between(TokenType startTokenType, TokenType endTokenType)
		{
			var startToken = mTokens.FirstOrDefault(t => t.TokenType == startTokenType);
			if (startToken == null)
			{
				return new TokenBlock(new Token[0]);
			}

			var endToken = mTokens.LastOrDefault(t => t.TokenType == endTokenType);
			if (endToken == null)
			{
				return new TokenBlock(new Token[0]);
			}

			return Between(startToken, endToken);
		}

		public TokenBlock BetweenAndIncluding(TokenType startTokenType, TokenType endTokenType)
		{
			var startToken = mTokens.FirstOrDefault(t => t.TokenType == startTokenType);
			if (startToken == null)
			{
				return new TokenBlock(new Token[0]);
			}

			var endToken = mTokens.LastOrDefault(t => t.TokenType == endTokenType);
			if (endToken == null)
			{
				return new TokenBlock(new Token[0]);
			}

			return BetweenAndIncluding(startToken, endToken);
		}

		public IEnumerable<TokenBlock> Split(TokenType splitOn)
		{
			return Split(splitOn, TokenType.Unknown);
		}

		/// <summary>
		/// Unknown means no trimming. In that mode separators are dropped, and leading or repeated
		/// ones make no empty blocks, so a,,b gives [a] and [b]. Otherwise, each separator that
		/// closes a block starts the next one, so a,b with Comma gives [a] and [,b]. A final
		/// trimTrailingTokenType token is removed from the last block.
		/// </summary>
		public IEnumerable<TokenBlock> Split(TokenType splitOn, TokenType trimTrailingTokenType)
		{
			var blocks = new List<TokenBlock>();
			var tokens = new List<Token>();
			foreach (var token in mTokens)
			{
				if (token.TokenType == splitOn)
				{
					if (tokens.Any())
					{
						blocks.Add(new TokenBlock(tokens));
						tokens = new List<Token>();
						if (trimTrailingTokenType != TokenType.Unknown)
						{
							tokens.Add(token);
						}
					}
				}
				else
				{
					tokens.Add(token);
				}
			}

			if (tokens.Any())
			{
				if (trimTrailingTokenType != TokenType.Unknown)
				{
					var lastToken = tokens.Last();
					if (lastToken.TokenType == trimTrailingTokenType)
					{
						tokens.Remove(lastToken);
					}
				}

				blocks.Add(new TokenBlock(tokens));
			}

			return blocks;
		}

		public override string ToString()
		{
			return string.Join(string.Empty, mTokens);
		}
	}
}

/*
 * Splits source text into a flat, ordered list of tokens and returns it wrapped in a TokenBlock.
 * Tokenize runs one alternation regex over the text and classifies each match with GetTokenType.
 * In a single pass it then reshapes the stream: it joins a minus sign with an adjacent number, an
 * identifier with an adjacent [], and a dot with the identifier after it. It also gathers a line
 * comment's pieces, up to the line break, into one Comment token, and turns the contents of a
 * block comment into one token between its delimiters. GetTokenType is an ordered chain of checks
 * that falls back to Identifier, and all working state lives in locals of Tokenize.
 */
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.Services
{
    [Service(typeof(ITokenizer), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio | SupportedContainers.Server | SupportedContainers.Designer)]
    public class Tokenizer : ITokenizer
    {
        private const bool CASE_INSENSITIVE = true;

        #region ========== Public Methods ==========

        /// <summary>
        /// Each token's Index is the character offset in text where its first character sits, and
        /// its Length is the length of its Value after any merging. Characters that no alternative
        /// matches, such as a lone '*', '!' or '+', produce no match and therefore no token.
        /// </summary>
        public TokenBlock Tokenize(string text)
        {
            // At each position the alternatives are tried left to right, so their order matters.
            // The two-character operators come before '=', '<' and '>', so "<=" never splits into
            // two tokens. Because the "string" alternative runs before the dotted-word rule,
            // "string.Empty" yields "string", "." and "Empty", while "foo.Empty" is a single
            // match. Without IgnoreCase, "String.Empty" also stays a single match. The dotted-word
            // rule takes in '-' and '+' between word characters, so "a-5" arrives as one match.
            string regExpression =
                @"\b(string)\b" + "|" +
                @"(\b\w+([.\-+]\w+)*\b)" + "|" +
                "(\"(?:(?:\\\\.)|[^\"\\\\])*\")" + "|" +
                @"(\"")" + "|" +
                "(==)" + "|" +
                "(!=)" + "|" +
                "(<=)" + "|" +
                "(>=)" + "|" +
                "(>)" + "|" +
                "(<)" + "|" +
                "(=)" + "|" +
                "(@)" + "|" +
                "(\\.)" + "|" +
                "(\\-)" + "|" +
                @"([;{}\[\]:(),])" + "|" +
                "([ ]+)" + "|" +
                "(\\t+)" + "|" +
                "(\\\\n)" + "|" +
                "(\\r?\n)" + "|" +
                "(/\\*)" + "|" +
                "(\\*/)" + "|" +
                "(~)" + "|" +
                "(\\r?//)";

            MatchCollection matches = Regex.Matches(
                text,
                regExpression,
                RegexOptions.Compiled | RegexOptions.CultureInvariant);

            List<Token> tokens = new List<Token>();
            // Non-null only while a line comment is open. It collects that comment's tokens, which
            // stay out of the output list until a match containing a line break closes the
            // comment.
            List<Token> commentStringBuilder = null;

            // State while inside a /* ... */ block
            var inBlockComment = false;
            // Receives the matched text found inside a block comment. Only matched pieces are
            // appended, so characters that no alternative matches are absent from the buffered
            // body.
            var blockCommentBuffer = new System.Text.StringBuilder();
            // Offset of the most recent block opener, used to position the body token when the
            // block closes.
            int blockCommentStartIndex = -1;

            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                int index = match.Index;
                string value = match.Value;

                // A merge below may overwrite these out values when it changes the token's kind.
                TokenType tokenType = GetTokenType(match.Value, out Keyword keyword, out bool isKeyword, out bool isTrivia);

                // Handle /* block comment start
                if (tokenType == TokenType.BeginCommentBlock)
                {
                    // A second opener inside a block restarts buffering, and the text gathered
                    // since the earlier opener is discarded.
                    inBlockComment = true;
                    blockCommentBuffer = new System.Text.StringBuilder();
                    blockCommentStartIndex = index;

                    var beginBlockToken = new Token
                    {
                        Index = index,
                        Length = value.Length,
                        Value = value,
                        TokenType = tokenType,
                        Keyword = keyword,
                        IsKeyword = isKeyword,
                        IsTrivia = isTrivia
                    };
                    tokens.Add(beginBlockToken);
                    continue;
                }

                // Handle */ block comment end
                if (tokenType == TokenType.EndCommentBlock)
                {
                    // A closer that appears outside any block comment is still emitted as an
                    // EndCommentBlock token. The null check also covers a second closer that
                    // arrives after the buffer was released.
                    if (inBlockComment && blockCommentBuffer != null)
                    {
                        string commentText = blockCommentBuffer.ToString();
                        if (commentText.Length > 0)
                        {
                            int indexOffset = tokens.Last().TokenType == TokenType.FreeFloatingComment ? 3 : 2;
                            var commentToken = new Token
                            {
                                Index = blockCommentStartIndex + indexOffset /* +/*|/++/~ */,
                                Length = commentText.Length,
                                Value = commentText,
                                TokenType = TokenType.Identifier,
                                Keyword = Keyword.None,
                                IsKeyword = false,
                                IsTrivia = false
                            };
                            tokens.Add(commentToken);
                        }
                        blockCommentBuffer = null;
                        blockCommentStartIndex = -1;
                    }
                    var endBlockToken = new Token
                    {
                        Index = index,
                        Length = value.Length,
                        Value = value,
                        TokenType = tokenType,
                        Keyword = keyword,
                        IsKeyword = isKeyword,
                        IsTrivia = isTrivia
                    };
                    tokens.Add(endBlockToken);
                    inBlockComment = false;
                    continue;
                }

                // If we're inside a block comment, buffer the value and skip normal processing
                if (inBlockComment)
                {

                    // A '~' inside a block stays a separate token at its own offset and is left
                    // out of the buffered body text.
                    if (tokenType == TokenType.FreeFloatingComment)
                    {
                        // If we find a free-floating comment (used by rule writer tool) , just add it as a token and continue
                        tokens.Add(new Token
                        {
                            Index = index,
                            Length = value.Length,
                            Value = value,
                            TokenType = tokenType,
                            Keyword = keyword,
                            IsKeyword = isKeyword,
                            IsTrivia = isTrivia
                        });
                        continue;
                    }

                    // Everything else inside the block, including line breaks and "//", is only
                    // buffered. If the text ends before a closer, the buffer is dropped and no
                    // body token is emitted.
                    blockCommentBuffer!.Append(value);
                    continue;
                }

                // Merge negative numeric literals: if this is a '-' directly followed by a NumericLiteral token in the match list
                if (value == "-" && (i + 1 < matches.Count))
                {
                    var nextMatch = matches[i + 1];
                    var nextValue = nextMatch.Value;
                    TokenType nextTokenType = GetTokenType(nextValue, out Keyword nextKeyword, out bool nextIsKeyword, out bool nextIsTrivia);

                    // Adjacency is checked by offset, so "- 5" stays two tokens. "-5" becomes the
                    // NumericLiteral "-5" at the minus sign's offset.
                    if (nextTokenType == TokenType.NumericLiteral &&
                        nextMatch.Index == (match.Index + match.Length))
                    {
                        // Merge into a single negative numeric literal token
                        value = "-" + nextValue;
                        tokenType = TokenType.NumericLiteral;
                        keyword = Keyword.None;
                        isKeyword = false;
                        isTrivia = false;

                        // Skip the next value (we consumed it)
                        i++;
                    }
                }
                else if (tokenType == TokenType.OpenBracket && tokens.Count > 0 && (i + 1 < matches.Count))
                {
                    // Merge [] into single identifier token, e.g. string[], int[]
                    var prevToken = tokens.Last();
                    var nextMatch = matches[i + 1];

                    var nextValue = nextMatch.Value;

                    TokenType nextTokenType = GetTokenType(nextValue, out Keyword nextKeyword, out bool nextIsTrivia, out bool nextIsKeyword);

                    // Whitespace tokens are emitted too, so the identifier check in practice
                    // requires the identifier to touch the bracket. "int[]" merges into the
                    // Identifier "int[]" at the offset of "int". In "int []" the last token is
                    // whitespace, so nothing merges. Only the gap between '[' and ']' is checked
                    // by offset.
                    if (prevToken.TokenType == TokenType.Identifier &&
                        nextTokenType == TokenType.CloseBracket &&
                        nextMatch.Index == (match.Index + match.Length)) // Adjacent brackets
                    {
                        // Merged value
                        string mergedValue = prevToken.Value + value + nextValue;

                        // The identifier already in the list is replaced by the merged token,
                        // which is added at the end of this iteration.
                        tokens.Remove(prevToken);

                        value = mergedValue;
                        index = prevToken.Index;
                        tokenType = TokenType.Identifier;
                        keyword = Keyword.None;
                        isKeyword = false;
                        isTrivia = false;

                        // Skip the next value (we consumed it)
                        i++;
                    }
                }

                // A '.' directly before an identifier is folded into it, so "  .Name" yields
                // ".Name" at index 2. That '.' was emitted as its own token just before, which is
                // why the last token is removed. This is skipped while a line comment is open,
                // because those tokens sit in commentStringBuilder, not in tokens.
                if (tokenType == TokenType.Identifier && match.Index > 0)
                {
                    var prevChar = text.Substring(match.Index - 1, 1);
                    
                    if (prevChar == "." && commentStringBuilder == null)
                    {
                        value = "." + match.Value;
                        index--;

                        tokens.Remove(tokens.Last());
                    }
                }
                
                Token token = new Token
                {
                    Index = index,
                    Length = value.Length,
                    Value = value,
                    TokenType = tokenType,
                    Keyword = keyword,
                    IsKeyword = isKeyword,
                    IsTrivia = isTrivia
                };

                // Merge multi-line comments, via "//"
                if (token.TokenType == TokenType.Comment)
                {
                    // Each comment-start token opens a fresh collector. From here until a line
                    // break, tokens go to the collector instead of the output list.
                    commentStringBuilder = new();
                }

                if (commentStringBuilder != null)
                {
                    commentStringBuilder.Add(token);
                    // The line-break match is itself collected, so the merged Value ends with the
                    // line break. The two-character backslash-n sequence contains no line break
                    // and does not close the comment. A comment with no line break before the end
                    // of text is never emitted, because the collector is only flushed here.
                    if (match.Value.Contains(Environment.NewLine) || match.Value.Contains("\n"))
                    {
                        string commentValue = null;
                        foreach (var commentToken in commentStringBuilder)
                        {
                            // Appending to a null string in C# starts from an empty string, and
                            // the collector holds at least the current token.
                            commentValue += commentToken.Value;
                        }

                        var firstToken = commentStringBuilder.First();

                        // The merged token starts at the first collected token's offset. For
                        // example, "// hi" plus a line feed at offset 4 gives Index 4 and Length
                        // 6, marked as trivia.
                        token = new Token
                        {
                            Index = firstToken.Index,
                            Length = commentValue.Length,
                            Value = commentValue,
                            TokenType = TokenType.Comment,
                            Keyword = Keyword.None,
                            IsKeyword = false,
                            IsTrivia = true
                        };

                        commentStringBuilder = null;
                    }
                }

                // Tokens are added here only when no line comment is being collected. A merged
                // comment reaches this point because the collector was cleared just above.
                if (commentStringBuilder == null)
                {
                    tokens.Add(token);
                }
            }

            return new TokenBlock(tokens);
        }

        #endregion

        #region  ========== Private Methods ==========

        /// <summary>
        /// Keyword matching ignores case using ordinal rules, so "IF" and "If" classify the same as
        /// "if".
        /// </summary>
        private bool CompareKeyword(string tokenText, string keyword)
        {
            return string.Equals(tokenText, keyword, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Classifies one matched string. The first branch that matches wins, so the order settles
        /// any overlap, and anything unrecognised falls back to Identifier. Only the keyword
        /// branches set isKeyword, and only the whitespace and newline branches set isTrivia.
        /// </summary>
        private TokenType GetTokenType(string tokenText, out Keyword keyword, out bool isKeyword, out bool isTrivia)
        {
            isKeyword = false;
            isTrivia = false;
            keyword = Keyword.None;

            // Keywords are tested first, so a keyword spelling is never classified as a boolean,
            // null or plain identifier.
            if (CompareKeyword(tokenText, "include"))
            {
                isKeyword = true;
                keyword = Keyword.Include;
                return TokenType.Include;
            }
            else if (CompareKeyword(tokenText, "entryPoint"))
            {
                isKeyword = true;
                keyword = Keyword.EntryPoint;
                return TokenType.EntryPoint;
            }
            else if (CompareKeyword(tokenText, "out"))
            {
                isKeyword = true;
                keyword = Keyword.Out;
                return TokenType.OutParam;
            }
            else if (CompareKeyword(tokenText, "default"))
            {
                isKeyword = true;
                keyword = Keyword.Default;
                return TokenType.Default;
            }
            else if (CompareKeyword(tokenText, "switch"))
            {
                isKeyword = true;
                keyword = Keyword.Switch;
                return TokenType.Switch;
            }
            else if (CompareKeyword(tokenText, "stringSwitch"))
            {
                isKeyword = true;
                keyword = Keyword.StringSwitch;
                return TokenType.StringSwitch;
            }
            else if (CompareKeyword(tokenText, "decision"))
            {
                isKeyword = true;
                keyword = Keyword.Decision;
                return TokenType.Decision;
            }
            else if (CompareKeyword(tokenText, "case"))
            {
                isKeyword = true;
                keyword = Keyword.Case;
                return TokenType.Case;
            }
            else if (CompareKeyword(tokenText, "label"))
            {
                isKeyword = true;
                keyword = Keyword.Label;
                return TokenType.Label;
            }
            else if (CompareKeyword(tokenText, "on"))
            {
                isKeyword = true;
                keyword = Keyword.On;
                return TokenType.On;
            }
            else if (CompareKeyword(tokenText, "waitOn"))
            {
                isKeyword = true;
                keyword = Keyword.WaitOn;
                return TokenType.WaitOn;
            }
            else if (CompareKeyword(tokenText, "waitAll"))
            {
                isKeyword = true;
                keyword = Keyword.WaitAll;
                return TokenType.WaitAll;
            }
            else if (CompareKeyword(tokenText, "waitAny"))
            {
                isKeyword = true;
                keyword = Keyword.WaitAny;
                return TokenType.WaitAny;
            }
            else if (CompareKeyword(tokenText, "listLoop"))
            {
                isKeyword = true;
                keyword = Keyword.ListLoop;
                return TokenType.ListLoop;
            }
            else if (CompareKeyword(tokenText, "forLoop"))
            {
                isKeyword = true;
                keyword = Keyword.ForLoop;
                return TokenType.ForLoop;
            }
            else if (CompareKeyword(tokenText, "whileLoop"))
            {
                isKeyword = true;
                keyword = Keyword.WhileLoop;
                return TokenType.WhileLoop;
            }
            else if (CompareKeyword(tokenText, "doWhileLoop"))
            {
                isKeyword = true;
                keyword = Keyword.DoWhileLoop;
                return TokenType.DoWhileLoop;
            }
            else if (CompareKeyword(tokenText, "exitPoint"))
            {
                isKeyword = true;
                keyword = Keyword.ExitPoint;
                return TokenType.ExitPoint;
            }
            else if (CompareKeyword(tokenText, "async"))
            {
                isKeyword = true;
                keyword = Keyword.Async;
                return TokenType.Async;
            }
            else if (CompareKeyword(tokenText, "parallel"))
            {
                isKeyword = true;
                keyword = Keyword.Parallel;
                return TokenType.Parallel;
            }
            else if (CompareKeyword(tokenText, "if"))
            {
                isKeyword = true;
                keyword = Keyword.If;
                return TokenType.If;
            }
            else if (CompareKeyword(tokenText, "else"))
            {
                isKeyword = true;
                keyword = Keyword.Else;
                return TokenType.Else;
            }
            else if (CompareKeyword(tokenText, "new"))
            {
                isKeyword = true;
                keyword = Keyword.New;
                return TokenType.New;
            }
            else if (CompareKeyword(tokenText, "globals"))
            {
                isKeyword = true;
                keyword = Keyword.Globals;
                return TokenType.Globals;
            }
            else if (CompareKeyword(tokenText, "locals"))
            {
                isKeyword = true;
                keyword = Keyword.Locals;
                return TokenType.Locals;
            }
            else if (CompareKeyword(tokenText, "typeProxy"))
            {
                isKeyword = true;
                keyword = Keyword.TypeProxy;
                return TokenType.TypeProxy;
            }
            else if (CompareKeyword(tokenText, "try"))
            {
                isKeyword = true;
                keyword = Keyword.Try;
                return TokenType.Try;
            }
            else if (CompareKeyword(tokenText, "catch"))
            {
                isKeyword = true;
                keyword = Keyword.Catch;
                return TokenType.Catch;
            }
            else if (CompareKeyword(tokenText, "ifException"))
            {
                isKeyword = true;
                keyword = Keyword.IfException;
                return TokenType.IfException;
            }
            else if (CompareKeyword(tokenText, "goto"))
            {
                isKeyword = true;
                keyword = Keyword.Goto;
                return TokenType.Goto;
            }
            else if (CompareKeyword(tokenText, "todo"))
            {
                isKeyword = true;
                keyword = Keyword.Todo;
                return TokenType.Todo;
            }
            else if (tokenText == Tokens.EQUALS)
            {
                return TokenType.Equals;
            }
            else if (tokenText == Tokens.NOT_EQUALS)
            {
                return TokenType.NotEquals;
            }
            else if (tokenText == Tokens.GREATER_THAN)
            {
                return TokenType.GreaterThan;
            }
            else if (tokenText == Tokens.GREATER_THAN_OR_EQUALS)
            {
                return TokenType.GreaterThanOrEquals;
            }
            else if (tokenText == Tokens.LESS_THAN)
            {
                return TokenType.LessThan;
            }
            else if (tokenText == Tokens.LESS_THAN_OR_EQUALS)
            {
                return TokenType.LessThanOrEquals;
            }
            else if (tokenText == Tokens.OPEN_BRACE)
            {
                return TokenType.OpenBrace;
            }
            else if (tokenText == Tokens.CLOSE_BRACE)
            {
                return TokenType.CloseBrace;
            }
            else if (tokenText == Tokens.OPEN_PARENTHESIS)
            {
                return TokenType.OpenParenthesis;
            }
            else if (tokenText == Tokens.CLOSE_PARENTHESIS)
            {
                return TokenType.CloseParenthesis;
            }
            else if (tokenText == Tokens.OPEN_BRACKET)
            {
                return TokenType.OpenBracket;
            }
            else if (tokenText == Tokens.CLOSE_BRACKET)
            {
                return TokenType.CloseBracket;
            }
            else if (tokenText == Tokens.COMMA)
            {
                return TokenType.Comma;
            }
            else if (tokenText == Tokens.SEMICOLON)
            {
                return TokenType.Semicolon;
            }
            else if (tokenText == Tokens.COLON)
            {
                return TokenType.Colon;
            }
            else if (tokenText == Tokens.UNDERSCORE)
            {
                return TokenType.Underscore;
            }
            else if (tokenText == Tokens.ASSIGN)
            {
                return TokenType.Assign;
            }
            else if (tokenText == Tokens.ATSYMBOL)
            {
                return TokenType.At;
            }
            else if (tokenText == Tokens.NEGATIVE)
            {
                return TokenType.Unknown;
            }
            else if (tokenText.StartsWith(Tokens.COMMENT))
            {
                return TokenType.Comment;
            }
            else if (tokenText.StartsWith(Tokens.BEGIN_COMMENT_BLOCK))
            {
                return TokenType.BeginCommentBlock;
            }
            else if (tokenText.StartsWith(Tokens.END_COMMENT_BLOCK))
            {
                return TokenType.EndCommentBlock;
            }
            else if (tokenText == "~")
            {
                return TokenType.FreeFloatingComment;
            }
            else if (string.IsNullOrWhiteSpace(tokenText))
            {
                isTrivia = true;
                return TokenType.Whitespace;
            }
            else if (Environment.NewLine == tokenText || tokenText == @"\n")
            {
                isTrivia = true;
                return TokenType.NewLine;
            }
            else if (tokenText.StartsWith(Tokens.QUOTE) &&
                     tokenText.EndsWith(Tokens.QUOTE) &&
                     tokenText.Length > 1)
            {
                return TokenType.StringLiteral;
            }
            else if (tokenText.Equals(true.ToString(), StringComparison.OrdinalIgnoreCase) ||
                     tokenText.Equals(false.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return TokenType.BooleanLiteral;
            }
            else if (tokenText.All(c => c >= '0' && c <= '9') ||
                (tokenText.Length > 1 && tokenText[0] == '-' && tokenText.Substring(1).All(c => c >= '0' && c <= '9')))
            {
                return TokenType.NumericLiteral;
            }
            else if (tokenText.Equals(Tokens.NULL, StringComparison.OrdinalIgnoreCase))
            {
                return TokenType.NullLiteral;
            }

            return TokenType.Identifier;
        }

        #endregion
    }
}

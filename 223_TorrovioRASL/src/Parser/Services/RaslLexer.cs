/*
 * A single-pass lexer that turns RASL source into a flat TokenBlock of tokens, each carrying its
 * index, length, text, type and keyword. The Tokenize loop keeps a position plus two pieces of
 * state that span iterations: the pending line-comment fragments and the block-comment content
 * span. These are passed by ref to the helpers, and while either is active its scanner handles
 * every step. Otherwise each Try helper is offered the current character in a fixed order, and the
 * first to return true consumes input. Some helpers look back at the last emitted token to fold an
 * adjacent dot or "[]" into an identifier. Keywords come from a case-insensitive map built once by
 * reflection over the Keyword enum.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.Services
{
    [Service(typeof(ITokenizer), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio | SupportedContainers.Server)]
    public class RaslLexer : ITokenizer
    {
        public TokenBlock Tokenize(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new TokenBlock(new List<Token>());

            // The capacity of one token per four characters is only a starting guess; the list
            // grows as needed.
            var tokens = new List<Token>(text.Length / 4);
            int pos = 0;
            int length = text.Length;
            // Non-null only while inside a // comment. It collects the "//" marker, the comment
            // text and the ending line break so FlushLineComment can merge them into one Comment
            // token.
            List<Token>? lineCommentTokens = null;

            // Block comment state (multi-line /* ... */ spanning multiple iterations)
            bool inBlockComment = false;
            int blockCommentContentStart = -1;
            int blockCommentContentLength = 0;

            // Every branch below consumes at least one character, so the loop always ends; the
            // first helper that returns true wins, which is why the order of checks matters.
            while (pos < length)
            {
                // ── Block comment interior scanning ───────────────────────
                // While inside a /* ... */ block, scan for:
                //   ~  -> FreeFloatingComment token (only before any content)
                //   */ -> close block, emit EndCommentBlock token
                // Everything else accumulates as content.
                if (inBlockComment)
                {
                    ScanBlockCommentInterior(text, length, tokens, ref pos, ref inBlockComment, ref blockCommentContentStart, ref blockCommentContentLength);
                    continue;
                }

                // ── Line comment scanning (// to end of line) ─────────────
                // When inside a line comment, accumulate content up to the end of
                // the line and flush it as a single Comment token.
                if (lineCommentTokens != null)
                {
                    ScanLineCommentContent(text, length, tokens, ref pos, ref lineCommentTokens);
                    continue;
                }

                char ch = text[pos];

                // ── Newlines (must check before generic whitespace) ────────
                if (TryAddEscapedNewLineToken(text, length, tokens, ch, ref pos))
                    continue;
                // Real line breaks (CR, LF or CRLF) become Whitespace trivia; only the escaped
                // two-character form checked just before gets the NewLine token type.
                if (TryAddNewLineToken(text, length, tokens, ch, ref pos))
                    continue;

                // ── Generic whitespace (spaces and tabs) ──────────────────
                if (TryAddWhitespaceToken(text, length, tokens, ch, ref pos))
                    continue;

                // ── String literals (must come before comment detection) ───
                if (TryAddStringLiteralToken(text, length, tokens, ch, ref pos))
                    continue;

                // ── Comments (line comment) ───────────────────────────────
                if (TryStartLineComment(text, length, ch, pos, ref lineCommentTokens, ref pos))
                    continue;

                // ── Block comments (multi-line /* ... */) ─────────────────
                if (TryStartBlockComment(text, length, tokens, ch, ref pos, ref inBlockComment, ref blockCommentContentStart, ref blockCommentContentLength))
                    continue;
                if (TryAddBlockCommentEndToken(text, length, tokens, ch, ref pos))
                    continue;

                // ── Two-character operators (check before single-char) ────
                if (TryAddTwoCharOperatorToken(text, length, tokens, ch, ref pos))
                    continue;

                // ── Single-character structural tokens ────────────────────
                if (TryAddSingleCharToken(tokens, ch, ref pos))
                    continue;

                // ── Minus, brackets, dot and underscore (context-dependent) ─
                if (TryAddMinusOrNegativeNumberToken(text, length, tokens, ch, ref pos))
                    continue;
                if (TryAddBracketToken(text, length, tokens, ch, ref pos))
                    continue;
                // The dot becomes an Unknown token on its own; if a word follows with no gap,
                // TryAddIdentifierOrKeywordToken removes that token and prefixes the dot to the
                // word.
                if (TryAddDotToken(tokens, ch, ref pos))
                    continue;
                // Only a lone underscore is claimed here; "_name" falls through to identifier
                // scanning.
                if (TryAddUnderscoreToken(text, length, tokens, ch, ref pos))
                    continue;

                // ── Identifiers, keywords and numbers ─────────────────────
                if (TryAddIdentifierOrKeywordToken(text, length, tokens, ch, ref pos))
                    continue;

                // ── Unknown / fallback ────────────────────────────────────
                tokens.Add(new Token
                {
                    Index = pos,
                    Length = 1,
                    Value = ch.ToString(),
                    TokenType = TokenType.Unknown,
                    Keyword = Keyword.None
                });
                // This handles any character no helper claims, such as '+', '*' not followed by
                // '/', '!' not followed by '=', '$', a form feed or a non-ASCII letter. It becomes
                // a one-character Unknown token, and the scan moves past exactly that character.
                pos++;
            }

            return new TokenBlock(tokens);
        }

        // ── Split helpers ────────────────────────────────────────────────

        /// <summary>
        /// Scans inside a &lt;code&gt;/* ... */&lt;/code&gt; comment block.
        /// Emits FreeFloatingComment at '~', EndCommentBlock at '*/', and accumulates content.
        /// </summary>
        private static void ScanBlockCommentInterior(
            string text,
            int length,
            List<Token> tokens,
            ref int pos,
            ref bool inBlockComment,
            ref int blockCommentContentStart,
            ref int blockCommentContentLength)
        {
            // When we encounter '~' before any content inside a block comment,
            // emit a FreeFloatingComment token.
            if (text[pos] == '~' && blockCommentContentLength == 0)
            {
                tokens.Add(new Token
                {
                    Index = pos,
                    Length = 1,
                    Value = "~",
                    TokenType = TokenType.FreeFloatingComment,
                    Keyword = Keyword.None
                });
                pos++;

                blockCommentContentStart = pos;      // reset so next token starts here
                blockCommentContentLength = 0;
                return;
            }

            // End of block comment
            if (text[pos] == '*' && pos + 1 < length && text[pos + 1] == '/')
            {
                // Flush accumulated content before emitting end-comment token
                if (blockCommentContentLength > 0)
                {
                    var flushedContent = text.Substring(blockCommentContentStart, blockCommentContentLength);
                    tokens.Add(new Token
                    {
                        Index = blockCommentContentStart,
                        Length = blockCommentContentLength,
                        Value = flushedContent,
                        TokenType = TokenType.Identifier,
                        Keyword = Keyword.None
                    });
                }

                tokens.Add(new Token
                {
                    Index = pos,
                    Length = 2,
                    Value = "*/",
                    TokenType = TokenType.EndCommentBlock,
                    Keyword = Keyword.None
                });
                pos += 2;

                // Resetting to the same values TryStartBlockComment uses returns the main loop to
                // normal scanning and leaves no stale span for a later block.
                inBlockComment = false;
                blockCommentContentStart = -1;
                blockCommentContentLength = 0;
                return;
            }

            // Accumulate content within block comment
            if (blockCommentContentStart == -1)
            {
                blockCommentContentStart = pos;
            }

            blockCommentContentLength++;
            pos++;
        }

        /// <summary>
        /// Scans the content of a line comment. Accumulates non-newline characters
        /// into a single Identifier token. At the end of the line or of the text,
        /// flushes the comment.
        /// </summary>
        private static void ScanLineCommentContent(
            string text,
            int length,
            List<Token> tokens,
            ref int pos,
            ref List<Token>? lineCommentTokens)
        {
            // Newline ends the comment: add it and flush
            if (text[pos] == '\r' || text[pos] == '\n')
            {
                // The line break that ends the comment joins the comment fragments instead of
                // becoming a separate Whitespace token, so "// hi" followed by CRLF becomes one
                // Comment token of length 7.
                var wsStart = pos;
                if (text[pos] == '\r' && pos + 1 < length && text[pos + 1] == '\n')
                    pos += 2;
                else
                    pos++;
                var newlineValue = text.Substring(wsStart, pos - wsStart);
                lineCommentTokens.Add(new Token
                {
                    Index = wsStart,
                    Length = newlineValue.Length,
                    Value = newlineValue,
                    TokenType = TokenType.Whitespace,
                    Keyword = Keyword.None,
                    IsTrivia = true
                });
                FlushLineComment(tokens, lineCommentTokens);
                // Clearing the list ends line-comment mode so the next iteration scans normally.
                lineCommentTokens = null;
                return;
            }

            // Scan a run of non-newline chars and emit as Identifier
            var start = pos;
            // Called right after "//", this takes the whole rest of the line in one step. The line
            // break itself is handled by the branch above on the next iteration, so a comment
            // normally takes two calls.
            while (pos < length && text[pos] != '\r' && text[pos] != '\n')
                pos++;
            if (pos > start)
            {
                var content = text.Substring(start, pos - start);
                lineCommentTokens.Add(new Token
                {
                    Index = start,
                    Length = content.Length,
                    Value = content,
                    TokenType = TokenType.Identifier,
                    Keyword = Keyword.None
                });
            }

            // EOF guard: a single-line comment with no trailing newline
            // is flushed here so that it is not dropped.
            if (pos >= length)
            {
                // At end of text the comment is flushed without a line break: "// x" gives a total
                // of 4 (2 for the marker plus 2 for " x") and becomes the Comment token "// x".
                var totalLen = lineCommentTokens!.Sum(t => t.Length);
                // Discard fragments that are just the "//" prefix.
                if (totalLen > 2)
                    FlushLineComment(tokens, lineCommentTokens);
                lineCommentTokens = null;
            }
        }

        /// <summary>
        /// Matches the two characters backslash and 'n' outside strings and comments and emits a
        /// NewLine trivia token, so a literal backslash-n followed by "abc" gives NewLine then
        /// Identifier "abc". Inside quotes the string scanner has already consumed the pair.
        /// </summary>
        private static bool TryAddEscapedNewLineToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            // Escaped newline within script context is treated as trivia: "\n"
            if (ch == '\\' && pos + 1 < length && text[pos + 1] == 'n')
            {
                tokens.Add(new Token
                {
                    Index = pos,
                    Length = 2,
                    Value = "\\n",
                    TokenType = TokenType.NewLine,
                    Keyword = Keyword.None,
                    IsTrivia = true
                });
                pos += 2;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Emits one Whitespace trivia token per line break. CRLF is taken as a pair and a lone CR
        /// or LF as one character, so two LFs in a row give two tokens.
        /// </summary>
        private static bool TryAddNewLineToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (ch != '\r' && ch != '\n')
                return false;

            var wsStart = pos;
            // Handle \r\n pairs
            if (ch == '\r' && pos + 1 < length && text[pos + 1] == '\n')
                pos += 2;
            else
                pos++;
            var newlineValue = text.Substring(wsStart, pos - wsStart);
            tokens.Add(new Token
            {
                Index = wsStart,
                Length = newlineValue.Length,
                Value = newlineValue,
                TokenType = TokenType.Whitespace,
                Keyword = Keyword.None,
                IsTrivia = true
            });
            return true;
        }

        /// <summary>
        /// Groups only a run of the same character, because the loop compares against ch: two
        /// spaces followed by a tab yield the two spaces and the tab as separate tokens.
        /// </summary>
        private static bool TryAddWhitespaceToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (ch != ' ' && ch != '\t')
                return false;

            var wsStart = pos;
            while (pos < length && text[pos] == ch)
                pos++;
            var whitespaceValue = text.Substring(wsStart, pos - wsStart);
            tokens.Add(new Token
            {
                Index = wsStart,
                Length = whitespaceValue.Length,
                Value = whitespaceValue,
                TokenType = TokenType.Whitespace,
                Keyword = Keyword.None,
                IsTrivia = true
            });
            return true;
        }

        /// <summary>
        /// Takes everything from the opening quote to the next unescaped quote, keeping quotes and
        /// escape sequences verbatim with no unescaping. Because this runs before comment
        /// detection, "//" inside quotes, as in "a//b", stays part of the string.
        /// </summary>
        private static bool TryAddStringLiteralToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (ch != '"')
                return false;

            var startPos = pos;
            pos++; // skip opening quote
            while (pos < length)
            {
                // A backslash skips the next character, so an escaped quote does not close the
                // string; a backslash as the very last character just ends the scan.
                if (text[pos] == '\\')
                {
                    // Skip escaped character (e.g. \" or \\)
                    if (pos + 1 < length)
                        pos += 2;
                    else
                        pos++;
                    continue;
                }
                if (text[pos] == '"')
                {
                    pos++; // skip closing quote
                    break;
                }
                pos++;
            }
            var value = text.Substring(startPos, pos - startPos);
            // StringLiteral needs more than one character with a quote at both ends. An
            // unterminated "abc that reaches the end of text, or a lone quote, therefore becomes
            // Unknown.
            var tokenType = value.Length > 1
                && value.StartsWith("\"", StringComparison.OrdinalIgnoreCase)
                && value.EndsWith("\"", StringComparison.OrdinalIgnoreCase)
                    ? TokenType.StringLiteral
                    : TokenType.Unknown;
            tokens.Add(new Token
            {
                Index = startPos,
                Length = value.Length,
                Value = value,
                TokenType = tokenType,
                Keyword = Keyword.None
            });
            return true;
        }

        private static bool TryStartLineComment(
            string text,
            int length,
            char ch,
            int pos,
            ref List<Token>? lineCommentTokens,
            ref int posRef)
        {
            if (ch != '/' || pos + 1 >= length || text[pos + 1] != '/')
                return false;

            lineCommentTokens = new List<Token>();
            lineCommentTokens.Add(new Token
            {
                Index = pos,
                Length = 2,
                Value = "//",
                TokenType = TokenType.Comment,
                Keyword = Keyword.None,
                IsTrivia = true
            });
            // pos is the caller's position copied by value, and posRef is the same variable by
            // reference; writing posRef moves the caller past "//". If "//" ends the text, the
            // main loop stops before ScanLineCommentContent runs, so no token is emitted for that
            // comment.
            posRef = pos + 2;
            return true;
        }

        private static bool TryStartBlockComment(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos,
            ref bool inBlockComment,
            ref int blockCommentContentStart,
            ref int blockCommentContentLength)
        {
            if (ch != '/' || pos + 1 >= length || text[pos + 1] != '*')
                return false;

            tokens.Add(new Token
            {
                Index = pos,
                Length = 2,
                Value = "/*",
                TokenType = TokenType.BeginCommentBlock,
                Keyword = Keyword.None
            });
            pos += 2;

            // This enters block mode: the main loop now sends every character to
            // ScanBlockCommentInterior, and the -1 start with zero length lets a leading '~' be
            // recognised.
            inBlockComment = true;
            blockCommentContentStart = -1;
            blockCommentContentLength = 0;
            return true;
        }

        private static bool TryAddBlockCommentEndToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (ch != '*' || pos + 1 >= length || text[pos + 1] != '/')
                return false;

            tokens.Add(new Token
            {
                Index = pos,
                Length = 2,
                Value = "*/",
                TokenType = TokenType.EndCommentBlock,
                Keyword = Keyword.None
            });
            pos += 2;
            return true;
        }

        private static bool TryAddTwoCharOperatorToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (pos + 1 >= length)
                return false;

            var next = text[pos + 1];
            TokenType twoCharType = TokenType.Unknown;
            if (ch == '=' && next == '=') twoCharType = TokenType.Equals;
            else if (ch == '=' && next == '>') twoCharType = TokenType.Arrow;
            else if (ch == '!' && next == '=') twoCharType = TokenType.NotEquals;
            else if (ch == '<' && next == '=') twoCharType = TokenType.LessThanOrEquals;
            else if (ch == '>' && next == '=') twoCharType = TokenType.GreaterThanOrEquals;

            // When no pair matches, ch is left for the single-character table. So "= >" gives
            // Assign, Whitespace and GreaterThan rather than Arrow, and a '!' without '=' ends up
            // Unknown.
            if (twoCharType == TokenType.Unknown)
                return false;

            tokens.Add(new Token
            {
                Index = pos,
                Length = 2,
                Value = text.Substring(pos, 2),
                TokenType = twoCharType,
                Keyword = Keyword.None
            });
            pos += 2;
            return true;
        }

        private static bool TryAddSingleCharToken(
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            // This is reached only when no two-character operator matched, so '<', '>' and '='
            // here are always standalone; '~' outside a block comment also becomes
            // FreeFloatingComment.
            var tokenType = ch switch
            {
                '{' => TokenType.OpenBrace,
                '}' => TokenType.CloseBrace,
                '(' => TokenType.OpenParenthesis,
                ')' => TokenType.CloseParenthesis,
                ',' => TokenType.Comma,
                ';' => TokenType.Semicolon,
                ':' => TokenType.Colon,
                '@' => TokenType.At,
                '~' => TokenType.FreeFloatingComment,
                '<' => TokenType.LessThan,
                '>' => TokenType.GreaterThan,
                '=' => TokenType.Assign,
                _ => TokenType.Unknown,
            };
            // Unknown doubles as the no-match result, letting later helpers try ch.
            if (tokenType == TokenType.Unknown)
                return false;

            tokens.Add(new Token
            {
                Index = pos,
                Length = 1,
                Value = ch.ToString(),
                TokenType = tokenType,
                Keyword = Keyword.None
            });
            pos++;
            return true;
        }

        private static bool TryAddMinusOrNegativeNumberToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (ch != '-')
                return false;

            // A minus directly followed by a digit always starts a negative integer, whatever came
            // before, and only digits are taken: "5 -3" gives NumericLiteral "5", Whitespace and
            // NumericLiteral "-3". Without a space, "5-3" never gets here, because identifier
            // scanning merges it into the single Identifier "5-3".
            if (pos + 1 < length && IsDigit(text[pos + 1]))
            {
                // Negative integer literal: -12
                var numStart = pos;
                pos++; // skip the '-'
                while (pos < length && IsDigit(text[pos]))
                    pos++;
                var value = text.Substring(numStart, pos - numStart);
                tokens.Add(new Token
                {
                    Index = numStart,
                    Length = value.Length,
                    Value = value,
                    TokenType = TokenType.NumericLiteral,
                    Keyword = Keyword.None
                });
                return true;
            }

            // A minus not followed by a digit has no dedicated type and is emitted as Unknown.
            tokens.Add(new Token
            {
                Index = pos,
                Length = 1,
                Value = "-",
                TokenType = TokenType.Unknown,
                Keyword = Keyword.None
            });
            pos++;
            return true;
        }

        private static bool TryAddBracketToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (ch == '[')
            {
                // A '[' directly followed by ']' and touching the end of a preceding Identifier
                // (its Index plus Length equals pos) is merged into that identifier. "Item[]"
                // becomes Identifier "Item[]" at the identifier's index, while "Item []" or
                // "Item[0]" produce separate bracket tokens.
                if (tokens.Count > 0 && pos + 1 < length && text[pos + 1] == ']')
                {
                    var lastIdx = tokens.Count - 1;
                    var lastToken = tokens[lastIdx];
                    if (lastToken.TokenType == TokenType.Identifier && lastToken.Index + lastToken.Length == pos)
                    {
                        var newValue = lastToken.Value + "[]";
                        // The previous token is replaced rather than edited; the replacement keeps
                        // its Index and takes the combined length.
                        tokens.RemoveAt(lastIdx);
                        tokens.Add(new Token
                        {
                            Index = lastToken.Index,
                            Length = newValue.Length,
                            Value = newValue,
                            TokenType = TokenType.Identifier,
                            Keyword = Keyword.None
                        });
                        pos += 2;
                        return true;
                    }
                }

                tokens.Add(new Token
                {
                    Index = pos,
                    Length = 1,
                    Value = "[",
                    TokenType = TokenType.OpenBracket,
                    Keyword = Keyword.None
                });
                pos++;
                return true;
            }

            if (ch == ']')
            {
                tokens.Add(new Token
                {
                    Index = pos,
                    Length = 1,
                    Value = "]",
                    TokenType = TokenType.CloseBracket,
                    Keyword = Keyword.None
                });
                pos++;
                return true;
            }

            return false;
        }

        private static bool TryAddDotToken(
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (ch != '.')
                return false;

            tokens.Add(new Token
            {
                Index = pos,
                Length = 1,
                Value = ".",
                TokenType = TokenType.Unknown,
                Keyword = Keyword.None
            });
            pos++;
            return true;
        }

        private static bool TryAddUnderscoreToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            // Declines when the next character is an identifier character, so "_x" and "__" go to
            // identifier scanning; a lone "_" before a space or at the end of text is claimed
            // here.
            if (ch != '_' || (pos + 1 < length && IsIdentPart(text[pos + 1])))
                return false;

            tokens.Add(new Token
            {
                Index = pos,
                Length = 1,
                Value = "_",
                TokenType = TokenType.Underscore,
                Keyword = Keyword.None
            });
            pos++;
            return true;
        }

        /// <summary>
        /// Digits count as identifier starts, so numbers, keywords and names all pass through here
        /// before ClassifyWord decides their type.
        /// </summary>
        private static bool TryAddIdentifierOrKeywordToken(
            string text,
            int length,
            List<Token> tokens,
            char ch,
            ref int pos)
        {
            if (!IsIdentStart(ch))
                return false;

            var start = pos;
            pos++; // consume first char
            while (pos < length)
            {
                // Consume identifier chars, and separators ('.', '-', '+') between them
                // e.g. barcode6.Value, abs15-20
                var c = text[pos];
                if (IsIdentPart(c))
                {
                    pos++;
                }
                else if ((c == '.' || c == '-' || c == '+') && pos + 1 < length && IsIdentStart(text[pos + 1]))
                {
                    // c is a separator followed by an identifier char. Consume the
                    // separator and the following run so the merged string contains it.
                    pos++;
                    // After a separator the following run is consumed and the outer loop
                    // continues, so chains merge: "barcode6.Value", "abs15-20" and "a+b" each
                    // become one token. By contrast, "a + b", or "a." followed by a space, stops
                    // at the separator.
                    while (pos < length && IsIdentPart(text[pos]))
                        pos++;
                }
                else if (c == '.' && pos + 1 < length && IsDigit(text[pos + 1]))
                {
                    // Dot followed by digit: decimal continuation e.g. 3.0
                    pos++;
                    while (pos < length && IsIdentPart(text[pos]))
                        pos++;
                }
                else
                {
                    break;
                }
            }
            var word = text.Substring(start, pos - start);

            // If the preceding token is a "." that is immediately adjacent (no whitespace),
            // consume it by merging it into the identifier.
            if (tokens.Count > 0)
            {
                var lastToken = tokens[tokens.Count - 1];
                // A dot token ending exactly where the word starts is folded into the word. In
                // "(x).Value" the ')' is followed by an Unknown '.', and "Value" then becomes
                // Identifier ".Value" starting at the dot. Only one preceding dot is merged.
                if (lastToken.Value == "."
                    && lastToken.Index == start - 1)
                {
                    word = "." + word;
                    start--;  // remapped to include the dot's original position
                    tokens.RemoveAt(tokens.Count - 1);
                }
            }

            // A folded-in dot puts a separator into the word, so ClassifyWord will not map it to a
            // keyword or a number.
            ClassifyWord(word, out var tokenType, out var keyword, out var isKeyword, out var isTrivia);
            tokens.Add(new Token
            {
                Index = start,
                Length = word.Length,
                Value = word,
                TokenType = tokenType,
                Keyword = keyword,
                IsKeyword = isKeyword,
                IsTrivia = isTrivia
            });
            return true;
        }

        // ── Core tokenization helpers ──────────────────────────────────

        private static readonly char[] mSeparators = ['.', '-', '+'];

        /// <summary>
        /// Built once when the type is initialised and only read afterwards; lookups ignore case
        /// through the dictionary's comparer.
        /// </summary>
        private static readonly Dictionary<string, (Keyword Keyword, TokenType TokenType)> mKeywordMap = BuildKeywordMap();

        /// <summary>
        /// Classifies a raw word text (identifier, keyword name, number, etc.)
        /// into the appropriate TokenType, Keyword enum value, and flags.
        /// </summary>
        private static void ClassifyWord(string word, out TokenType tokenType,
            out Keyword keyword, out bool isKeyword, out bool isTrivia)
        {
            // These defaults let each early return below set only the values that differ.
            isKeyword = false;
            isTrivia = false;
            keyword = Keyword.None;

            // 1) If the word is a known keyword (case-insensitive), classify it.
            //    Words that contain a separator ('.', '-', '+') are never mapped to
            //    keywords, so they are tokenized as identifiers.
            if (word.IndexOfAny(mSeparators) < 0
                && mKeywordMap.TryGetValue(word, out var keywordResult))
            {
                // Keyword lookup comes first, so a keyword string takes precedence over the
                // literal checks below, in any letter case.
                isKeyword = true;
                keyword = keywordResult.Keyword;
                tokenType = keywordResult.TokenType;
                return;
            }

            // 2) Boolean literals.
            if (word.Equals("true", StringComparison.OrdinalIgnoreCase)
                || word.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                // The comparison ignores case, so "TRUE" and "False" are BooleanLiteral as well.
                tokenType = TokenType.BooleanLiteral;
                return;
            }

            // 3) Null literal.
            if (word.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                tokenType = TokenType.NullLiteral;
                return;
            }

            // 4) Numeric literal.
            if (word.All(c => c >= '0' && c <= '9'))
            {
                // Only words made entirely of ASCII digits count, so "007" is NumericLiteral while
                // "3.0" or "5-3" fall through to Identifier.
                tokenType = TokenType.NumericLiteral;
                return;
            }

            // 5) Default: identifier.
            tokenType = TokenType.Identifier;
        }

        /// <summary>
        /// Concatenates the collected fragments into one Comment trivia token at the index of "//".
        /// The fragments are contiguous in the text, so the merged length matches the span they
        /// cover. A null or empty list adds nothing.
        /// </summary>
        private static void FlushLineComment(List<Token> tokens, List<Token>? commentTokens)
        {
            if (commentTokens == null || commentTokens.Count == 0)
                return;

            var content = string.Concat(commentTokens.Select(t => t.Value));
            var first = commentTokens[0];
            tokens.Add(new Token
            {
                Index = first.Index,
                Length = content.Length,
                Value = content,
                TokenType = TokenType.Comment,
                Keyword = Keyword.None,
                IsTrivia = true
            });
        }

        // ── Keyword map building ───────────────────────────────────────

        /// <summary>
        /// Build a mapping from keyword strings (case-insensitive) to
        /// the corresponding Keyword enum and TokenType. Keywords are discovered
        /// automatically by matching enum names to TokenType names:
        /// Keyword.X -> TokenType.X for all non-None Keywords.
        /// </summary>
        private static Dictionary<string, (Keyword Keyword, TokenType TokenType)> BuildKeywordMap()
        {
            // The case-insensitive comparer here is what makes keyword lookup ignore case.
            var map = new Dictionary<string, (Keyword Keyword, TokenType TokenType)>(StringComparer.OrdinalIgnoreCase);

            var tokenTypes = new Dictionary<Keyword, TokenType>();

            foreach (Keyword kw in Enum.GetValues(typeof(Keyword)))
            {
                if (kw == Keyword.None)
                    continue;

                var name = kw.ToString();
                // A keyword is paired only with a TokenType of exactly the same name; this parse
                // is case-sensitive, and keywords with no matching name are left out.
                if (Enum.TryParse<TokenType>(name, out var tt))
                {
                    tokenTypes[kw] = tt;
                }
            }

            // Out always gets OutParam as its token type, whether or not a same-named TokenType
            // exists.
            tokenTypes[Keyword.Out] = TokenType.OutParam;

            foreach (var kv in tokenTypes)
            {
                var kw = kv.Key;
                var tt = kv.Value;
                var fi = typeof(Keyword).GetField(kw.ToString());
                // Only Keyword fields carrying KeywordAttribute are mapped, and the text matched
                // in scripts is the attribute's Name, not the enum member name.
                var attr = fi?.GetCustomAttribute<KeywordAttribute>();
                if (attr != null)
                {
                    var keywordString = attr.Name;
                    // Because assignment goes through the indexer, a Name shared by two keywords
                    // keeps whichever entry is processed last instead of throwing.
                    map[keywordString] = (kw, tt);
                }
            }

            return map;
        }

        // ── Character class helpers ───────────────────────────────────

        private static bool IsIdentStart(char c) =>
            c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or '_' or (>= '0' and <= '9');

        /// <summary>
        /// Uses the same ASCII set as IsIdentStart, which also admits digits; letters outside A to
        /// Z are not identifier characters.
        /// </summary>
        private static bool IsIdentPart(char c) =>
            c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9') or '_';

        private static bool IsDigit(char c) => c is >= '0' and <= '9';
    }
}

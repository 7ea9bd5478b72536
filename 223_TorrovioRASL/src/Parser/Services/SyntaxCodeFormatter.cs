/*
 * Pretty-prints an AutomationSyntax by walking its SyntaxParts recursively, adding tab indentation
 * and line breaks around braces and semicolon-terminated statements. One indentation counter,
 * passed by ref, is shared across all recursion levels. An open brace raises it and a close brace
 * lowers it, so depth follows brace pairs rather than call depth. Whitespace trivia is collapsed
 * by calling ReplaceTrivia on the tree's own trivia nodes. If formatting yields an empty string,
 * the tree's ToString output is returned instead.
 */
using Torrovio.RASL.Syntax;
using System;
using System.Linq;
using System.Text;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Parser.Services
{
    [Service(typeof(ISyntaxCodeFormatter), ServiceType.Singleton, SupportedContainers.All)]
    public class SyntaxCodeFormatter : ISyntaxCodeFormatter
    {
        /// <summary>
        /// Environment.NewLine is CRLF on Windows and LF elsewhere, so the output differs by
        /// platform.
        /// </summary>
        private static readonly string NEW_LINE = Environment.NewLine;
        private static readonly string INDENTATION = "\t";
        private static readonly string TRIVIA_SPEARATOR = " ";

        public string FormatSyntax(AutomationSyntax syntax)
        {
            if (syntax == null)
                throw new ArgumentNullException("syntax");

            var indentation = 0;
            var formattedSyntax = InternalFormatSyntax(syntax.SyntaxParts, false, ref indentation);

            // Fallback to original syntax value if internal format syntax fails
            if (string.IsNullOrEmpty(formattedSyntax))
                formattedSyntax = syntax.ToString();
            return formattedSyntax;
        }

        private string InternalFormatSyntax(SyntaxList syntaxParts, bool processIndentation, ref int indentation)
        {
            var sbSyntax = new StringBuilder();
            var subIndentation = 0;
            
            // A part list gets leading indentation when the caller asks for it or when its last
            // element is a semicolon, as for a statement: at depth 2, "x;" becomes two tabs then
            // "x;".
            var addIndentation = processIndentation || syntaxParts.LastOrDefault() is SemiColonToken;

            if (addIndentation)
                sbSyntax.Append(GetIndentation(indentation));
            
            for (var i = 0; i < syntaxParts.Count; i++)
            {
                var syntaxToken = syntaxParts[i];
                if (syntaxToken is BodySyntax)
                {
                    sbSyntax.Append(InternalFormatSyntax(((BodySyntax)syntaxToken).SyntaxParts, false, ref indentation));
                    continue;
                }

                if (syntaxToken is SyntaxNode node)
                {
                    // subIndentation counts the block nodes already emitted at this level. Only
                    // the first block is indented by its own call; each later block gets a line
                    // break and indentation appended after the block before it.
                    sbSyntax.Append(InternalFormatSyntax(node.SyntaxParts, subIndentation == 0 && node is BaseBlockSyntax, ref indentation));
                    if(node is BaseBlockSyntax)
                    {
                        subIndentation += 1;
                    }

                    // No separator is added before a close brace, because the brace branch writes
                    // its own line break; after a semicolon-terminated node a line break follows.
                    if (i < syntaxParts.Count - 1 && !(syntaxParts[i + 1] is CloseBraceToken))
                    {
                        // The node must have at least one part, because Last() throws on an empty
                        // list.
                        if (node.SyntaxParts.Last() is SemiColonToken)
                        {
                            sbSyntax.Append(NEW_LINE);
                        }
                        else if (subIndentation > 0 && syntaxParts[i + 1] is BaseBlockSyntax)
                        {
                            sbSyntax.Append(NEW_LINE);
                            sbSyntax.Append(GetIndentation(indentation));
                        }
                    }
                    continue;
                }

                var isOpenBrace = syntaxToken is OpenBraceToken;
                var isCloseBrace = syntaxToken is CloseBraceToken;
                if (isOpenBrace)
                {
                    // The open brace goes on its own line at the current depth, and depth rises
                    // before the child lines; the line break after the brace is added once its
                    // text is written.
                    sbSyntax.Append(NEW_LINE);
                    sbSyntax.Append(GetIndentation(indentation));
                    indentation += 1;
                }
                else if (isCloseBrace)
                {
                    // Depth drops before the indent is written, so a close brace at inner depth 1
                    // is written at depth 0, aligned with its opening brace.
                    sbSyntax.Append(NEW_LINE);
                    indentation -= 1;
                    sbSyntax.Append(GetIndentation(indentation));
                }
                else
                {
                    if (syntaxToken is SyntaxTrivia trivia)
                    {
                        // Trivia with mixed characters, such as CRLF or a space and a tab, becomes
                        // one space unless it already is one space. A run of one repeated
                        // character longer than one, such as two spaces, also becomes one space. A
                        // single tab or LF is kept.
                        var triviaChars = trivia.ToString().Distinct();
                        if (triviaChars.Count() > 1 && trivia.ToString() != TRIVIA_SPEARATOR)
                        {
                            trivia.ReplaceTrivia(TRIVIA_SPEARATOR);
                        }
                        else if (triviaChars.Count() == 1 && trivia.ToString().Length > 1)
                        {
                            if (triviaChars.First().ToString() == TRIVIA_SPEARATOR)
                            {
                                trivia.ReplaceTrivia(TRIVIA_SPEARATOR);
                            }
                            else
                            {
                                trivia.ReplaceTrivia(TRIVIA_SPEARATOR);
                            }
                        }
                    }
                }
                sbSyntax.Append(syntaxToken.ToString());

                if (isOpenBrace)
                {
                    sbSyntax.Append(NEW_LINE);
                }
            }
            return sbSyntax.ToString();
        }

        private string GetIndentation(int indentation)
        {
            // Writes one tab per level; Enumerable.Repeat throws ArgumentOutOfRangeException for a
            // negative count, which a close brace with no matching open brace would produce.
            return string.Concat(Enumerable.Repeat(INDENTATION, indentation));
        }
    }
}

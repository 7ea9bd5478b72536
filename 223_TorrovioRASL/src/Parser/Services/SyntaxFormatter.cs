/*
 * Rewrites the trivia of a syntax tree in place to give it a fixed layout, then numbers its lines.
 * The public Format runs a recursive pass that indents statements with tabs by nesting depth, sets
 * spacing around parameters and parentheses, and puts body braces on their own lines. The
 * top-level fix-ups for an AutomationSyntax run after that pass, so they override it. Line numbers
 * are computed last because they are counted from the newlines in the final trivia.
 */
namespace Torrovio.RASL.Parser.Services;

using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

/// <summary>
/// This class provides the implementation of the ISyntaxFormatter interface.
/// </summary>
[Service(typeof(ISyntaxFormatter), ServiceType.Singleton)]
public class SyntaxFormatter : ISyntaxFormatter
{
    /// <summary>
    /// Formats the syntax node.
    /// </summary>
    /// <param name="syntaxNode">The syntax node.</param>
    public void Format(Torrovio.RASL.Syntax.SyntaxNode syntaxNode)
    {
        if (syntaxNode == null)
        {
            throw new ArgumentNullException(nameof(syntaxNode));
        }

        // Top-level parts start at indent level 0, and each BodySyntax adds one tab.
        Format(syntaxNode, 0);

        if (syntaxNode is AutomationSyntax)
        {
            // The first syntax in the file can't have any leading trivia so reset it
            var firstSyntax = syntaxNode.SyntaxParts.FirstOrDefault(s => s is not SyntaxTrivia);
            // IndentSyntax may have given the first statement a leading newline; clearing it keeps
            // the output from starting with a blank line.
            firstSyntax?.ReplaceLeadingTrivia(string.Empty);

            var lastIncludeSyntax = syntaxNode.SyntaxParts.LastOrDefault(s => s is IncludeSyntax);
            // Only the last include gets a newline here; the loop below skips includes, so earlier
            // includes keep the trailing trivia the pass left them.
            lastIncludeSyntax?.ReplaceTrailingTrivia(TriviaFactory.NewLine);

            // We want a newline after all top level syntax to keep it clean
            foreach (var syntax in syntaxNode.SyntaxParts.Where(s => s is not IncludeSyntax && s is SyntaxNode).ToArray())
            {
                // Non-node parts such as loose tokens are left as they are.
                syntax.ReplaceTrailingTrivia(TriviaFactory.NewLine);
            }
        }

        // Compute and set line numbers after formatting
        int currentLine = 0;
        // Counting starts at 0, so line numbers are zero-based.
        ComputeLineNumbers(syntaxNode, ref currentLine);
    }

    /// <summary>
    /// Dives through the syntax elements of a syntax node and process it.
    /// </summary>
    /// <param name="syntaxNode">The syntax node.</param>
    /// <param name="indentLevel">The indent level.</param>
    private void Format(Torrovio.RASL.Syntax.SyntaxNode syntaxNode, int indentLevel)
    {
        // Iterate over the syntax nodes
        foreach (var syntax in syntaxNode.SyntaxParts.ToList())
        {
            if (syntax is SyntaxTrivia)
            {
                // We don't do anything to any white space
                continue;
            }

            // Children of a body are formatted one level deeper, while its own braces are placed
            // at the body's level; a body at level 0 gives '{' and '}' no tabs and its statements
            // one tab.
            if (syntax is BodySyntax bodySyntax)
            {
                // Recursively process the sub body
                this.Format(bodySyntax, indentLevel + 1);

                // Body syntax is absolutely on its own lines
                this.IndentSyntax(bodySyntax.OpenBrace, indentLevel);
                this.IndentSyntax(bodySyntax.CloseBrace, indentLevel);
                // This continue skips the generic handling below, so a body is never also treated
                // as a plain node or token.
                continue;
            }
            else if (syntax is ParameterListSyntax parameterListSyntax)
            {
                // Format comma spacing
                var parameterSeparators = parameterListSyntax.Parameters.ToList().Skip(1);

                foreach (var paramSep in parameterSeparators)
                {
                    // Every parameter after the first gets exactly one space before it, whatever
                    // spacing the source had.
                    paramSep.ReplaceLeadingTrivia(TriviaFactory.Space);
                }
            }

            // We don't want a space after the parentheses for invoke and declarations
            if (syntax is ParameterListSyntax || syntax is ParameterDeclarationSyntax)
            {
                // These nodes lose their leading trivia so they sit directly against the preceding
                // token.
                syntax.ReplaceLeadingTrivia(string.Empty);
            }
            else
            {
                if (syntax is OpenParenthesesToken && !(syntax.Parent is ParameterListSyntax) && (syntax.Parent is not ParameterListDeclarationSyntax) && (syntax.Parent is not InvokeReferenceSyntax))
                {
                    // Any other open parenthesis gets exactly one space before it.
                    syntax.ReplaceLeadingTrivia(TriviaFactory.Space);
                }

                if (syntax is SyntaxNode subNode)
                {
                    // Recursively process the sub syntax
                    this.Format(subNode, indentLevel);
                }
                else if (syntax is ColonToken && syntax.Parent is CaseSyntax)
                {
                    // Case syntax don't have spaces after the colon
                    syntax.ReplaceLeadingTrivia(string.Empty);
                }
                else
                {
                    // Leaf tokens move to a new line only when the previous non-trivia syntax is a
                    // semicolon, a body or an open brace; anywhere else their spacing is left as
                    // found.
                    var previousSyntax = this.GetPreviousNonTriviaToken(syntax);

                    // Newlines are controlled by semicolons and braces
                    if (previousSyntax is SemiColonToken || previousSyntax is BodySyntax || previousSyntax is OpenBraceToken)
                    {
                        // Indent the syntax
                        this.IndentSyntax(syntax, indentLevel);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Indents the syntax.
    /// </summary>
    /// <param name="syntax">The syntax.</param>
    /// <param name="indentLevel">The indent level.</param>
    private void IndentSyntax(Torrovio.RASL.Syntax.Syntax syntax, int indentLevel)
    {
        // Get the previous syntax element that is not white space
        Torrovio.RASL.Syntax.Syntax previousSyntax = GetPreviousNonTriviaToken(syntax);

        // If we have a previous syntax, clear its trailing trivia
        if (previousSyntax != null)
        {
            // Remove any trailing white space from the previous syntax
            previousSyntax.ReplaceTrailingTrivia(new SyntaxTrivia(string.Empty));

            // Remove any trailing white space from the parent of the previous syntax
            previousSyntax.Parent?.ReplaceTrailingTrivia(new SyntaxTrivia(string.Empty));
        }

        // The syntax leading trivia are the indent
        string indentString = this.GetIndentString(indentLevel);
        // Environment.NewLine is '\r\n' on Windows and '\n' elsewhere; ComputeLineNumbers counts
        // only '\n', which either form holds once. Example: level 2 gives a new line followed by
        // two tabs.
        syntax.ReplaceLeadingTrivia(new SyntaxTrivia(Environment.NewLine + indentString));
    }

    /// <summary>
    /// Gets the indent string.
    /// </summary>
    /// <param name="indentLevel">The indent level.</param>
    /// <returns>A string containing white space indents.</returns>
    private string GetIndentString(int indentLevel)
    {
        string indentString = string.Empty;
        // Level 0 or a negative level yields an empty string.
        while (indentLevel > 0)
        {
            // Indent with tabs
            indentString += "\t";
            --indentLevel;
        }
        return indentString;
    }

    /// <summary>
    /// Finds the nearest non-trivia syntax before the given one. It takes the previous sibling if
    /// there is one; otherwise it takes the previous sibling of the parent and descends one level
    /// into it for its last non-trivia part. It looks no further up than the parent, so it returns
    /// null for the first part of a node whose parent has no earlier non-trivia sibling.
    /// </summary>
    private Torrovio.RASL.Syntax.Syntax? GetPreviousNonTriviaToken(Torrovio.RASL.Syntax.Syntax syntax)
    {
        var previousToken = this.GetPreviousNonTriviaSibling(syntax);

        if (previousToken != null)
        {
            return previousToken;
        }

        if (syntax.Parent == null)
        {
            return null;
        }

        previousToken = this.GetPreviousNonTriviaSibling(syntax.Parent);

        if (previousToken is SyntaxNode previousSyntax)
        {
            // Only one level is entered; if that last part is itself a node, the node is returned
            // rather than its last token.
            return previousSyntax.SyntaxParts.LastOrDefault(s => s is not SyntaxTrivia);
        }

        return previousToken;
    }

    /// <summary>
    /// Walks backwards from the syntax's position in its parent; null means it has no parent, is
    /// not found among the parent's parts, or has only trivia before it.
    /// </summary>
    private Torrovio.RASL.Syntax.Syntax? GetPreviousNonTriviaSibling(Torrovio.RASL.Syntax.Syntax syntax)
    {
        if (syntax.Parent == null)
        {
            return null;
        }

        int index = syntax.Parent.SyntaxParts.IndexOf(syntax);

        if (index > 0)
        {
            while (index > 0)
            {
                --index;

                if (syntax.Parent.SyntaxParts[index] is not SyntaxTrivia)
                {
                    return syntax.Parent.SyntaxParts[index];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Assigns StartLine and EndLine depth first by counting '\n' characters in trivia, in string
    /// literal values and in identifiers inside a comment block; other tokens are treated as
    /// single-line. currentLine is passed by ref, so numbering continues across siblings and
    /// nesting levels.
    /// </summary>
    private void ComputeLineNumbers(SyntaxNode node, ref int currentLine)
    {
        // -1 means no start line has been seen yet.
        int nodeStartLine = -1;

        foreach (Torrovio.RASL.Syntax.Syntax s in node.SyntaxParts)
        {
            // Handle container nodes.
            if (s is SyntaxNode childNode)
            {
                ComputeLineNumbers(childNode, ref currentLine);

                // If we haven't captured the node's start line, set it to the child's start line.
                if (nodeStartLine == -1)
                {
                    // A node starts where its first child node or non-trivia token starts,
                    // whichever comes first.
                    nodeStartLine = childNode.StartLine;
                }

                // The processed child node sets its own line data.
                continue;
            }

            // For non-container syntax parts, store the current line as the token's start.
            s.StartLine = currentLine;

            // If we haven't set the node's start line, use this token's start.
            if (nodeStartLine == -1 && s is not SyntaxTrivia)
            {
                nodeStartLine = s.StartLine;
            }

            // If the syntax part is a SyntaxTrivia, update the current line based on newlines in its text.
            if (s is SyntaxTrivia st)
            {
                currentLine += st.Value.Count(c => c == '\n');
            }
            // If the syntax part is a StringLiteralSyntax, update the current line based on newlines in its value.
            else if (s is StringLiteralSyntax sl)
            {
                // A null value adds no lines.
                currentLine += sl.Value?.ToString()?.Count(c => c == '\n') ?? 0;
            }
            // Only in a CommentBlockSyntax, if the syntax part is an IdentifierSyntax update the current line based on newlines in its value.
            else if (node is CommentBlockSyntax && s is IdentifierSyntax identifierSyntax)
            {
                currentLine += identifierSyntax.Value.Count(c => c == '\n');
            }
            // If we haven't set the node's start line, use this token's start.
            else if (nodeStartLine == -1)
            {
                nodeStartLine = s.StartLine;
            }

            // EndLine is taken after counting, so a multi-line literal or trivia ends on a later
            // line than it starts.
            s.EndLine = currentLine;
        }

        // Adjust the node's start if no tokens appear before container nodes, and set its end to the current line.
        node.StartLine = nodeStartLine == -1 ? currentLine : nodeStartLine;
        // A node with no non-trivia part gets the current line as its start; its end is always the
        // line reached after its last part.
        node.EndLine = currentLine;
    }
}

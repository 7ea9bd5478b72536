namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// A syntax that opens a block of its own (a function, a loop, a wait); the code formatter
    /// indents such blocks.
    /// </summary>
    public abstract class BaseBlockSyntax : SyntaxNode
    {
    }
}

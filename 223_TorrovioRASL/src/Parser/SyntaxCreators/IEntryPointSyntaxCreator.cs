namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates EntryPointSyntax from a token stream.
/// </summary>
public interface IEntryPointSyntaxCreator : ISyntaxCreator
{
}

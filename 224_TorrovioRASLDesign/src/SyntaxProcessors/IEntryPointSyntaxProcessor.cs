namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IEntryPointSyntaxProcessor : ISyntaxProcessor {
}

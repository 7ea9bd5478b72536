namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IIdentifierSyntaxProcessor : ISyntaxProcessor {
}

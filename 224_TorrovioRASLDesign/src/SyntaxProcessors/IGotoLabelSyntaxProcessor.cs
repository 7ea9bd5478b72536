namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IGotoLabelSyntaxProcessor : ISyntaxProcessor {
}

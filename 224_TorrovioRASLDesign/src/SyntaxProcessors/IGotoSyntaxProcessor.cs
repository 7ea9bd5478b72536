namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IGotoSyntaxProcessor : ISyntaxProcessor {
}

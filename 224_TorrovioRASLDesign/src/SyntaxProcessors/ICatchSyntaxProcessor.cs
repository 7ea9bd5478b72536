namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ICatchSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ILiteralSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IBodySyntaxProcessor : ISyntaxProcessor {
}

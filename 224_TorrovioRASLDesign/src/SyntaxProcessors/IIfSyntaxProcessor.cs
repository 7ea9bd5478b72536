namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IIfSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IInvokeReferenceSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IMethodInvokeProcessor : ISyntaxProcessor {
}

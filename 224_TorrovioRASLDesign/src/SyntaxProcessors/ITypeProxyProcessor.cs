namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ITypeProxyProcessor : ISyntaxProcessor {
}

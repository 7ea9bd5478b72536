namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ILocalsSyntaxProcessor : ISyntaxProcessor {
}

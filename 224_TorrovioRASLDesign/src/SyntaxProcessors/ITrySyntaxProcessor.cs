namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ITrySyntaxProcessor : ISyntaxProcessor {
}

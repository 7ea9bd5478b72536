namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IParallelProcessor : ISyntaxProcessor {
}

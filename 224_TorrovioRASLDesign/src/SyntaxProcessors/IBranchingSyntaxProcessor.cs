namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IBranchingSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface INewSyntaxProcessor : ISyntaxProcessor {
}

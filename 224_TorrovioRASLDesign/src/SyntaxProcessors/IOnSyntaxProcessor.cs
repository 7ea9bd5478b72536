namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IOnSyntaxProcessor : ISyntaxProcessor {
}

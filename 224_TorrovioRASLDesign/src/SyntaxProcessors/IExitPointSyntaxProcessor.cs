namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IExitPointSyntaxProcessor : ISyntaxProcessor {
}

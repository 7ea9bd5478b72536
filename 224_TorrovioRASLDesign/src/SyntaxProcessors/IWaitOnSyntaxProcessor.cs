namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IWaitOnSyntaxProcessor : ISyntaxProcessor {
}

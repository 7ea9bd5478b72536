namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IWaitAllSyntaxProcessor : ISyntaxProcessor {
}

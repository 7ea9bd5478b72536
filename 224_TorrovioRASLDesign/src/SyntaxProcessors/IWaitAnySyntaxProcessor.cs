namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IWaitAnySyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IWaitForDownloadsSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IUseKeySyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ICommentBlockSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IToDoSyntaxProcessor : ISyntaxProcessor {
}

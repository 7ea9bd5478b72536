namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ILabelSyntaxProcessor : ISyntaxProcessor {
}

namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IDecisionSyntaxProcessor : ISyntaxProcessor {
}

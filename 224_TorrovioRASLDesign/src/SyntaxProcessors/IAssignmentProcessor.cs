namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IAssignmentProcessor : ISyntaxProcessor {
}

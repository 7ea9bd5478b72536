namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IParameterIdentifierProcessor : ISyntaxProcessor {
}

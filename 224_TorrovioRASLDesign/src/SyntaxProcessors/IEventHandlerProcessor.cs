namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IEventHandlerProcessor : ISyntaxProcessor {
}

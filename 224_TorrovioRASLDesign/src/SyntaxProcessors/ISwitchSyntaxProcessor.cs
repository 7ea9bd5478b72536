namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface ISwitchSyntaxProcessor : ISyntaxProcessor {
}

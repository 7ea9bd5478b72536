namespace Torrovio.RASL.Design.SyntaxProcessors;

public interface IStringSwitchSyntaxProcessor : ISyntaxProcessor {
}

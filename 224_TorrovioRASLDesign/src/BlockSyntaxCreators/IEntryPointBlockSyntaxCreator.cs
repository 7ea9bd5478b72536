namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IEntryPointBlockSyntaxCreator : IBlockSyntaxCreator
{
}

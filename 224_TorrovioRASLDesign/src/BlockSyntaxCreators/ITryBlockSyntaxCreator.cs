namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface ITryBlockSyntaxCreator : IBlockSyntaxCreator
{
}

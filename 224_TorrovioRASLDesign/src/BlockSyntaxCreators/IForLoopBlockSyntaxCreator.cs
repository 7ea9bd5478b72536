namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IForLoopBlockSyntaxCreator : IBlockSyntaxCreator
{
}

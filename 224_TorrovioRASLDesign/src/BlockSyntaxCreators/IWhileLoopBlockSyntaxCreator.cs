namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IWhileLoopBlockSyntaxCreator : IBlockSyntaxCreator
{
}

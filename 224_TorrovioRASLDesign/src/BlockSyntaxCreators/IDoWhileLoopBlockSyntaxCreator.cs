namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IDoWhileLoopBlockSyntaxCreator : IBlockSyntaxCreator
{
}

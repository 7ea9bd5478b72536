namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IListLoopBlockSyntaxCreator : IBlockSyntaxCreator
{
}

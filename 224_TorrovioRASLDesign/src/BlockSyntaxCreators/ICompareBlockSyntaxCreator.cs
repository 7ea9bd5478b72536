namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface ICompareBlockSyntaxCreator : IBlockSyntaxCreator
{
}

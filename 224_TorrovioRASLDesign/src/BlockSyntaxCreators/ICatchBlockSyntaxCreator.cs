namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface ICatchBlockSyntaxCreator : IBlockSyntaxCreator
{
}

namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IMethodBlockSyntaxCreator : IBlockSyntaxCreator
{
}

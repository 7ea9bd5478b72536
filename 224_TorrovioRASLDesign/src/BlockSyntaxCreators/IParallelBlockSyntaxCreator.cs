namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IParallelBlockSyntaxCreator : IBlockSyntaxCreator
{
}

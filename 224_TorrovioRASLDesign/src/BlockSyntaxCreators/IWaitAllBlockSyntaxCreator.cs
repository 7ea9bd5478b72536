namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IWaitAllBlockSyntaxCreator : IBlockSyntaxCreator
{
}

namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IWaitAnyBlockSyntaxCreator : IBlockSyntaxCreator
{
}

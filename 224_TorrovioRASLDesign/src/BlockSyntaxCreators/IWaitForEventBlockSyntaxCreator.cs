namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IWaitForEventBlockSyntaxCreator : IBlockSyntaxCreator
{
}

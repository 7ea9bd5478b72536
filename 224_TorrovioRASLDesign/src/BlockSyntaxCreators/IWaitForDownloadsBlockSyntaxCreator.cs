namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IWaitForDownloadsBlockSyntaxCreator : IBlockSyntaxCreator
{
}

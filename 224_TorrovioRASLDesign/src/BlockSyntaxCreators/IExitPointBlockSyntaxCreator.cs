namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IExitPointBlockSyntaxCreator : IBlockSyntaxCreator
{
}

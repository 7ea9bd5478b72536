namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IEventBlockSyntaxCreator : IBlockSyntaxCreator
{
}

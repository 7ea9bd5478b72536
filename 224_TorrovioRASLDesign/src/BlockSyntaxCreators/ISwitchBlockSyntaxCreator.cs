namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface ISwitchBlockSyntaxCreator : IBlockSyntaxCreator
{
}

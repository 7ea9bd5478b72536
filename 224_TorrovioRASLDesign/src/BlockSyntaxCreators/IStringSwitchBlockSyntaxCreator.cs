namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IStringSwitchBlockSyntaxCreator : IBlockSyntaxCreator
{
}

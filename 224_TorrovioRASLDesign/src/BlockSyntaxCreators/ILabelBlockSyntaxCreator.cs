namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface ILabelBlockSyntaxCreator : IBlockSyntaxCreator
{
}

namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IPropertyBlockSyntaxCreator : IBlockSyntaxCreator
{
}

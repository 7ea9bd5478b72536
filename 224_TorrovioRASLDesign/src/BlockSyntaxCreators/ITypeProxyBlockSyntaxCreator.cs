namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface ITypeProxyBlockSyntaxCreator : IBlockSyntaxCreator
{
}

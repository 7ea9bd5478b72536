namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IConstructorBlockSyntaxCreator : IBlockSyntaxCreator
{
}

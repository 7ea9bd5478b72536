namespace Torrovio.RASL.Design.BlockSyntaxCreators;

public interface IBranchingBlockSyntaxCreator
{
}

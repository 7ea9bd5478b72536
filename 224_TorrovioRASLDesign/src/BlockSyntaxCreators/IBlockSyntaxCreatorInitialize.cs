/*
 * Gives a creator the creation session and block syntax helper before use.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using Torrovio.RASL.Design.Services;

public interface IBlockSyntaxCreatorInitialize
{
    void Initialize(ISyntaxCreationSession session, IBlockSyntaxHelper blockSyntaxHelper);
}

/*
 * Serializes automation code from a DI container to a given path.
 */
namespace Torrovio.RASL.Design.Services;

using Torrovio.Shared;

public interface IAutomationCodeSerializer
{
    void Serialize( IDIContainer container, string path );
}

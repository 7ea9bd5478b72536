/*
 * Contract for adding remoting services to a given IDIContainer.
 */
namespace Torrovio.Shared.Remoting
{
    public interface IRemotingRegistrationService
    {
        void RegisterServices(IDIContainer container);
    }
}

/*
 * Declares a factory that creates a RefreshTokenHandler on demand.
 */
namespace RaltaRix.Server.Client.Services.RefreshStrategy
{
    public interface IRefreshTokenHandlerFactory
    {
        #region Methods

        RefreshTokenHandler CreateHandler();

        #endregion
    }
}

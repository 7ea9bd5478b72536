/*
 * Defines a contract whose implementers expose a settable user name.
 */
namespace Torrovio.Core.Shared.Services {
    public interface IAuthenticationService {
        
        /// <summary>
        /// Implementers must supply both getter and setter.
        /// </summary>
        string UserName {get;set;}
    }
}

/*
 * Contract that builds an InputInfo for a recorded input value, with a separate method for manual
 * steps, which take no control or target.
 */
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Models;
using RaltaRix.Design;

namespace Torrovio.Recording.Services
{
    public interface IInputResolver
    {
        InputInfo GetInputInfo(ComponentIdentity controlId, object targetId, MemberData memberData, object inputValue);
        InputInfo GetManualStepInputInfo(MemberData memberData, object inputValue);
    }
}

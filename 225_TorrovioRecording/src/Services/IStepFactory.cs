/*
 * Contract for building steps: CreateStep needs the recorded application and control, while
 * CreateManualStep needs only the member plus its input and output info.
 */
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using RaltaRix.Design;

namespace Torrovio.Recording.Services
{
    public interface IStepFactory
    {
        Step CreateStep(IRecordableApplication application, ComponentIdentity controlId, MemberData memberData, InputInfo[] inputInfo, OutputInfo outputInfo);
        ManualStep CreateManualStep(MemberData memberData, InputInfo[] inputInfo, OutputInfo outputInfo);
    }
}

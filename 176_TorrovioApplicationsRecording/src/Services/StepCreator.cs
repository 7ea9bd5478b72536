using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;
using Torrovio.Container.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// Adds the steps the recorders note to the recording: the member of the target's control that the action
    /// calls, or that sets the value recorded, is the step's member.
    /// </summary>
    [Service(typeof(IStepCreator), ServiceType.Singleton, SupportedContainers.Studio)]
    public class StepCreator : IStepCreator
    {
        private readonly IRecordingController mRecordingController;
        private readonly IPriorityMemberFinder mPriorityMemberFinder;
        private readonly ILogger mLogger;

        public StepCreator(IRecordingController recordingController, IPriorityMemberFinder priorityMemberFinder, ILogger logger)
        {
            mRecordingController = recordingController;
            mPriorityMemberFinder = priorityMemberFinder;
            mLogger = logger;
        }

        public void AddActionStep(ComponentIdentity controlId, TargetData targetData, object inputValue)
        {
            var memberData = targetData.Control == null ? null : mPriorityMemberFinder.GetActionPriorityMember(targetData.Control);
            AddStep(controlId, targetData, memberData, inputValue);
        }

        public void AddSetValueStep(ComponentIdentity controlId, TargetData targetData)
        {
            var value = targetData.RecordingValue;
            var memberData = targetData.Control == null || value == null ? null
                : mPriorityMemberFinder.GetSetValuePriorityMember(targetData.Control, value.GetType());
            AddStep(controlId, targetData, memberData, value);
        }

        private void AddStep(ComponentIdentity controlId, TargetData targetData, MemberData memberData, object inputValue)
        {
            if (memberData == null)
            {
                mLogger.LogWarning<StepCreator>(IntegrationLoggerConsts.RECORDING,
                    $"{nameof(StepCreator)} - No member to record for target {targetData.Name} ({targetData.TargetType.Name}).");
                return;
            }

            mRecordingController.AddStep(controlId, targetData.UniqueId, memberData, inputValue, null);
        }
    }
}

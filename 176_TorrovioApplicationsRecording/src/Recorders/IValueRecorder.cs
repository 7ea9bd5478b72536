/*
 * Declares the contract for recorders that track a value on a target rather than an action. It
 * adds to ITargetRecorder a way to read the monitored member and an initializer that supplies the
 * services used for comparison and step creation.
 */
using RaltaRix.Adapters;
using Torrovio.Applications.Recording.Services;
using Torrovio.Core.Services;
using Torrovio.Recording.Shared.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Recorders;

/// <summary>
/// GenericValueRecorder reads its injected services in both GetMonitorMemberValue and
/// NotifyEventFired, so Initialize has to come first.
/// </summary>
public interface IValueRecorder : ITargetRecorder
{
   /// <summary>
   /// Get the value of the monitored member.
   /// </summary>
   /// <param name="target">The target from which to obtain the value.</param>
   /// <returns>The value or null if it cannot be found.</returns>
   object GetMonitorMemberValue(ITarget target);
   
   /// <summary>
   /// Initialize this value recorder.
   /// </summary>
   /// <param name="monitorMember">The member (property or method) to invoke when a value needs to be interrogated.</param>
   /// <param name="stepCreator">The step creator to use when the value has changed.</param>
   /// <param name="valueFinder">The ability to discover and invoke methods or properties in a given target.</param>
   /// <param name="recordingController">The ability to register changes on controls to record actions or values as part of the recording service.</param>
   /// <param name="equalityService">The ability to test two instances for simple equality.</param>
   /// <param name="logger">The logger.</param>
   void Initialize(string monitorMember, IStepCreator stepCreator, ITargetValueFinder valueFinder, IRecordingController recordingController,
      IEqualityService equalityService, ILogger logger);
}

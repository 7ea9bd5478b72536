using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;

namespace Torrovio.Applications.Recording.Services;

/// <summary>
/// Factory class for creating test studio <see cref="IRecordingBox"/> instances.
/// </summary>
public interface IRecordingBoxFactory
{
   /// <summary>
   /// Create a recording box instance.
   /// </summary>
   /// <exception cref="System.InvalidOperationException">If cannot create a recording box.</exception>
   /// <param name="bcTarget">The target to record against.</param>
   /// <param name="targetDesigner">The target designer that models the target for Studio.</param>
   /// <param name="originalMousePosition">The mouse position of the recording box was created at.</param>
   /// <param name="clickEventHandler">The event that can receive events clicks on the recording box UI.</param>
   /// <param name="delayedStepEditorHandler">The event that sends alerts to the display the step editor.</param>
   /// <param name="controlCreationHandler">The event that sends alerts to create controls in studio.</param>
   /// <param name="automaticRecording">On true, the initial State is Interrogating the currentTarget.,else it sets the state to Removed.</param>
   /// <returns>The recording box reference instance. Never null.</returns>
   IRecordingBox CreateRecordingBox(IBasicControlTarget bcTarget, IInterrogationTargetDesigner targetDesigner, System.Drawing.Point originalMousePosition,
      TargetButtonClickEventHandler clickEventHandler, PromptForRecordStepHandler delayedStepEditorHandler, ControlCreationHandler controlCreationHandler, bool automaticRecording);
}

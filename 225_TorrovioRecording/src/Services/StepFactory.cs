/*
 * Builds recorded steps and manual steps and numbers both from one counter per factory. Each step
 * then goes to the step info service, which fills in its display texts before the step is
 * returned. All required arguments are checked first, and a missing one throws
 * ArgumentNullException. The counter only advances after every check passes, so a rejected call
 * never uses up a number.
 */
using System;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Services;
using Torrovio.Recording.Shared.Models;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Implementation of a factory to create step classes.
    /// </summary>
    [Service(typeof(IStepFactory))]
    public class StepFactory : IStepFactory
    {
        /// <summary>
        /// Used after every creation to compute the step's action, control, application, input and
        /// output descriptions.
        /// </summary>
        private readonly IStepInfoService mStepInfoService;

        /// <summary>
        /// The next unique ID value of a created step.
        /// </summary>
        private int mNextId = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="StepFactory"/> class.
        /// </summary>
        /// <param name="stepInfoService">The step info service.</param>
        public StepFactory(IStepInfoService stepInfoService)
        {
            mStepInfoService = stepInfoService;
        }

        /// <summary>
        /// Creates a new step from the applicable bindings.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="controlId">The control id.</param>
        /// <param name="memberData">The member data.</param>
        /// <param name="inputInfo">The input info.</param>
        /// <param name="outputInfo">The out info.</param>
        /// <returns></returns>
        public Step CreateStep(IRecordableApplication application, ComponentIdentity controlId, MemberData memberData, InputInfo[] inputInfo, OutputInfo outputInfo)
        {
            // IsNullOrEmpty rejects an empty identity as well as null. The application argument is
            // not checked and may be null.
            if (ComponentIdentity.IsNullOrEmpty(controlId))
            {
                throw new ArgumentNullException(nameof(controlId));
            }

            if (memberData == null)
            {
                throw new ArgumentNullException(nameof(memberData));
            }

            if (inputInfo == null)
            {
                throw new ArgumentNullException(nameof(inputInfo));
            }

            if (outputInfo == null)
            {
                throw new ArgumentNullException(nameof(outputInfo));
            }

            // Post-increment gives the first step id 0, then 1, and so on. Ids are unique only
            // within this factory instance.
            var step = new Step(mNextId++)
            {
                Application = application,
                ControlId = controlId,
                MemberData = memberData,
                InputInfo = inputInfo,
                OutputInfo = outputInfo
            };

            // Passing false means any part that cannot be resolved is logged as an error. The step
            // is still created and returned, with an "ERROR - " text in that description.
            mStepInfoService.SetInfo(step, false);

            return step;
        }

        /// <summary>
        /// Same flow as CreateStep, but with no application or control argument; only member, input
        /// and output data are required and checked.
        /// </summary>
        public ManualStep CreateManualStep(MemberData memberData, InputInfo[] inputInfo, OutputInfo outputInfo)
        {
            if (memberData == null)
            {
                throw new ArgumentNullException(nameof(memberData));
            }

            if (inputInfo == null)
            {
                throw new ArgumentNullException(nameof(inputInfo));
            }

            if (outputInfo == null)
            {
                throw new ArgumentNullException(nameof(outputInfo));
            }

            // Draws from the same counter as CreateStep, so recorded and manual steps never share
            // an id within one factory. The generated ControlId gives manual steps a non-empty
            // identity like recorded steps.
            var step = new ManualStep(mNextId++)
            {
                MemberData = memberData,
                InputInfo = inputInfo,
                OutputInfo = outputInfo,
                ControlId = ComponentIdentity.Generate("ManualStep") // Just a dummy automation id for the manual step so we are consistent with other steps
            };

            // SetInfo treats ManualStep as its own case, so the generated control id is never
            // looked up for a control name, application name or sensitivity.
            mStepInfoService.SetInfo(step, false);

            return step;
        }
    }
}

/*
 * A Step subtype whose Clone override returns a ManualStep, so copies keep the subtype.
 */
namespace Torrovio.Recording.Models
{
    public class ManualStep : Step
    {
        public ManualStep(int id) : base(id) { }

        public override object Clone()
        {
            // The copy is shallow: the InputInfo array, the OutputInfo object and Application are
            // shared with the original, so editing them affects both. Any property added to Step
            // must also be added here and in Step.Clone.
            return new ManualStep(Id)
            {
                ActionDescription = ActionDescription,
                Application = Application,
                ApplicationName = ApplicationName,
                ControlId = ControlId,
                MemberData = MemberData,
                InputInfo = InputInfo,
                OutputInfo = OutputInfo,
                TargetId = TargetId,
                ControlName = ControlName,
                InputDescription = InputDescription,
                OutputDescription = OutputDescription,
                IsControlSensitive = IsControlSensitive,
                LoginControlType = LoginControlType,
                TestStatus = TestStatus
            };
        }
    }
}

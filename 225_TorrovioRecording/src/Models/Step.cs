/*
 * Represents one recorded action: the application and control it touched, the member it invoked,
 * where its inputs come from and where its output goes, plus its test status. The display strings
 * and TestStatus raise change notifications so bound views refresh. Identity and data properties
 * such as ControlId, InputInfo and OutputInfo do not, so views are not told when those are
 * replaced after binding. Clone builds a new Step with the same Id that shares its reference-type
 * data.
 */
using System;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix.Services;
using Torrovio.Recording.Shared;
using Torrovio.Recording.Shared.Models;
using Torrovio.Recording.Shared.Services;
using RaltaRix.Design;

namespace Torrovio.Recording.Models
{
    public class Step : ModelBindableBase, ICloneable
    {
        private string mApplicationName;
        private string mControlName;
        private string mActionDescription;
        private string mInputDescription;
        private string mOutputDescription;
        private TestStatus mTestStatus;

        /// <summary>
        /// Id is fixed at construction and is the only member without a setter. Clones keep the
        /// same Id, so an Id does not identify a single Step instance.
        /// </summary>
        public Step(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public string ApplicationName
        {
            get => mApplicationName;
            set
            {
                mApplicationName = value;
                // Notifies on every assignment without comparing to the old value; the other
                // notifying setters behave the same way.
                RaisePropertyChanged(nameof(ApplicationName));
            }
        }

        public string ControlName
        {
            get => mControlName;
            set
            {
                mControlName = value;
                RaisePropertyChanged(nameof(ControlName));
            }
        }

        public string ActionDescription
        {
            get => mActionDescription;
            set
            {
                mActionDescription = value;
                RaisePropertyChanged(nameof(ActionDescription));
            }
        }

        public string InputDescription
        {
            get => mInputDescription;
            set
            {
                mInputDescription = value;
                RaisePropertyChanged(nameof(InputDescription));
            }
        }

        public string OutputDescription
        {
            get => mOutputDescription;
            set
            {
                mOutputDescription = value;
                RaisePropertyChanged(nameof(OutputDescription));
            }
        }

        
        public ComponentIdentity ControlId { get; set; }

        public IRecordableApplication Application { get; set; }

        public MemberData MemberData { get; set; }
        public InputInfo[] InputInfo { get; set; }
        public OutputInfo OutputInfo { get; set; }

        public string TargetId { get; set; }

        /// <summary>
        /// Returns the first InputInfo entry, or null when the array is null or empty. For example,
        /// a two-element array yields InputInfo[0], and an empty array yields null.
        /// </summary>
        public InputInfo PrimaryInput => InputInfo == null || InputInfo.Length == 0 ? null : InputInfo[0];

        public bool IsControlSensitive { get; set; }

        public LoginControlType LoginControlType { get; set; }

        public TestStatus TestStatus
        {
            get => mTestStatus;
            set
            {
                mTestStatus = value;
                RaisePropertyChanged(nameof(TestStatus));
            }
        }

        /// <summary>
        /// Virtual so subtypes such as ManualStep can return their own type. The copy is shallow:
        /// the InputInfo array and the OutputInfo object are the same instances as the original's,
        /// so changing an input on a clone changes the original too. A new Step property must be
        /// added to this initializer and to ManualStep.Clone, or clones will lose it.
        /// </summary>
        public virtual object Clone()
        {
            return new Step(Id)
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

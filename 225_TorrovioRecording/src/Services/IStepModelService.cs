/*
 * Contract behind step editing. Initialize is the only member that takes a Step. ControlType,
 * Actions and IsActionTarget describe the control, and the Get methods list the valid input and
 * output choices. UpdateStep and UpdateManualStep take the edited name, action and input and
 * output settings.
 */
using Torrovio.Recording.Models;
using Torrovio.Recording.Shared.Models;
using Torrovio.Studio.Shared;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix.Design;

namespace Torrovio.Recording.Services
{
    public interface IStepModelService
    {
        void Initialize(Step step);

        TypeDisplayNameModel ControlType { get; }

        ICollection<MemberData> Actions { get; }

        bool IsActionTarget { get; }

        ICollection<InputTypes> GetValidInputTypes(InputTypes currentType);

        ICollection<OutputTypes> GetValidOutputTypes(MemberData action);

        ICollection<OutputTypes> GetValidManualStepOutputTypes(MemberData action);

        /// <summary>
        /// Takes System.Reflection.ParameterInfo, not one of the recording parameter models.
        /// </summary>
        object GetDefaultValue(ParameterInfo parameterInfo);

        /// <summary>
        /// Parameter, control and variable sources are passed as strings, alongside the chosen
        /// input and output types.
        /// </summary>
        void UpdateStep(string name, MemberData memberData, InputTypes primaryInputType, string entryPointParameter, string controlParameter, IMethodDescriptor methodDescriptor, OutputTypes outputType, 
            string exitPointParameter, string variable, ComponentIdentity automationId);

        void UpdateManualStep(string name, MemberData memberData, IMethodDescriptor methodDescriptor, OutputTypes outputType, string outputParameter, string variable);

        void SetMemberInfo(MemberData memberData);
    }
}

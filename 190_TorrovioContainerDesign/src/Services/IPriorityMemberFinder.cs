using System;
using System.Collections.Generic;
using Torrovio.Recording.Shared.Models;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Finds the members of a control type in the order the recorders' control configuration gives them.
    /// </summary>
    public interface IPriorityMemberFinder
    {
        /// <summary>The members of <paramref name="controlType"/>, highest priority first.</summary>
        IReadOnlyCollection<MemberData> GetMemberDataByPriority(Type controlType);

        /// <summary>The manual steps the configuration names.</summary>
        IReadOnlyCollection<ManualStepModel> GetManualStepMemberData();

        /// <summary>The members of <paramref name="control"/> whose conditions it meets, highest priority first.</summary>
        IReadOnlyCollection<MemberData> GetMemberDataByPriority(System.ComponentModel.IComponent control);

        /// <summary>The member an action recorded on <paramref name="control"/> calls, or null.</summary>
        MemberData GetActionPriorityMember(System.ComponentModel.IComponent control);

        /// <summary>The member that sets a value of <paramref name="requiredDataType"/> on <paramref name="control"/>, or null.</summary>
        MemberData GetSetValuePriorityMember(System.ComponentModel.IComponent control, Type requiredDataType);

        /// <summary>The member holding the value of <paramref name="control"/>, or null.</summary>
        System.Reflection.MemberInfo GetValuePriorityMember(System.ComponentModel.IComponent control);
    }
}

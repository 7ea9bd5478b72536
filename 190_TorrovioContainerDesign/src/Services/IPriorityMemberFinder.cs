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
    }
}

using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Provisions for DesignerExplorer to move selected steps in a composite recording to an automation design surface.
    /// </summary>
    public interface IAutomationRecorderBridge
    {
        /// <summary>
        /// Moves all selected DesignEventsand IDesignerCompositeItems to the associated 
        /// associated automation design surface, represented by the control id.
        /// </summary>
        /// <param name="automationId">An RaltaRix.Design.ComponentIdentity for the associated
        /// control id of the destination automation.</param>
        IEnumerable<IConnectionBlock> MoveSelectedStepsToAutomation(ComponentIdentity automationId);

        /// <summary>
        /// Method to encapsulate an offline call to the runtime to get the ids for the selected
        /// design steps (DesignEvent and IDesignerCompsiteItem instances).
        /// </summary>
        IEnumerable<ComponentIdentity> GetSelectedStepsControlIds();

        /// <summary>
        /// Removes the selected steps.
        /// </summary>
        void RemoveSelectedSteps();

        /// <summary>
        /// Returns the MemberInfo for the specified type and name.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        MemberInfo GetMemberInfo(Type type, string name);
    }
}

/*
 * Contract for an application the recorder can drive. It raises start, stop and target-ready
 * events, turns target objects into control identities, runs a recording session, answers
 * reflective questions about a control's members, and focuses or highlights controls.
 * CreateControl returns the ComponentIdentity that the focus and highlight methods take.
 */
using RaltaRix.Design;
using Torrovio.Recording.Shared.Models;
using System;
using System.Collections.Generic;

namespace Torrovio.Recording.Shared.Services
{
    /// <summary>
    /// GetMemberDataByPriority returns MemberData items, so each one is already a non-special
    /// method, or a property paired with a get or set usage.
    /// </summary>
    public interface IRecordableApplication
    {
        /// <summary>
        /// Started and Stopped use ApplicationEventArgs, so handlers always receive a non-null
        /// application.
        /// </summary>
        event EventHandler<ApplicationEventArgs> Started;

        event EventHandler<ApplicationEventArgs> Stopped;

        /// <summary>
        /// The event args carry the control identity, the target id and a rectangle that is never
        /// Rect.Empty.
        /// </summary>
        event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;

        /// <summary>
        /// Gets the applications ID.
        /// </summary>
        ComponentIdentity Id { get; }

        /// <summary>
        /// Gets control identity for a specific object type.
        /// </summary>
        /// <param name="target">The system target.</param>
        /// <returns></returns>
        ComponentIdentity CreateControl(object target);

        void StartRecording();

        /// <summary>
        /// Takes the wanted pause state as a bool, rather than offering separate pause and resume
        /// calls.
        /// </summary>
        void ChangePauseState(bool isPaused);

        void StopRecording(bool abandon);
         
        /// <summary>
        /// Gets the collection of MemberData associated with a specific control. 
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        IReadOnlyCollection<MemberData> GetMemberDataByPriority(System.ComponentModel.IComponent control);

        /// <summary>
        /// Gets a value indicating if the control is the target of an action.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        bool GetIsActionTarget(System.ComponentModel.IComponent control);

        /// <summary>
        /// Returns the member associated with the value of the form control.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        System.Reflection.MemberInfo GetValueMember(System.ComponentModel.IComponent control);
        
        /// <summary>
        /// Focus on the UIA automation element
        /// </summary>
        /// <param name="controlId">Control ID to focus on</param>
        void FocusControl(ComponentIdentity controlId);

        /// <summary>
        /// Checks if the UIA automation element can be highlighted (can have a border drawn around it)
        /// </summary>
        /// <param name="controlId">Control ID to check</param>
        /// <returns></returns>
        bool CanHighlight(ComponentIdentity controlId);

        /// <summary>
        /// Highlights the UIA automation element (draws a border around it)
        /// </summary>
        /// <param name="controlId">Control ID to highlight</param>
        void Highlight(ComponentIdentity controlId);

        /// <summary>
        /// Removes the highlight on the UIA automation element
        /// </summary>
        /// <param name="controlId">Control ID to remove the highlight from</param>
        void RemoveHighlight(ComponentIdentity controlId);
    }
}

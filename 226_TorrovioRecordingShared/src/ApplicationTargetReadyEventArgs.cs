/*
 * Event data for TargetReady on IRecordableApplication. It bundles the application, the control
 * identity, an opaque target id and the target's onscreen rectangle, and the constructor checks
 * that each of these is present. TargetElementId and ExecuteOnSave can still be written after
 * construction, so handlers can change them while the event is passed along.
 */
using RaltaRix.Design;
using Torrovio.Recording.Shared.Services;
using System;
using System.Windows;

namespace Torrovio.Recording.Shared
{
    /// <summary>
    /// Information regarding changes of true in target elements residing in the field of view. 
    /// </summary>
    public class ApplicationTargetReadyEventArgs : EventArgs
    {
        public IRecordableApplication Application { get; }

        public ComponentIdentity ControlId { get; }

        public object TargetId { get; }

        /// <summary>
        /// Gets the target control's onscreen position and size.
        /// </summary>
        public Rect TargetControlScreenRectangle { get; }

        /// <summary>
        /// Gets or sets the target element id.
        /// This could be a role or across an abstraction like logical name.
        /// </summary>
        public string TargetElementId { get; set; }

        public bool ExecuteOnSave { get; set; }        

        public ApplicationTargetReadyEventArgs(
            IRecordableApplication application, 
            ComponentIdentity controlId, 
            object targetId, 
            Rect targetControlScreenRectangle,
            string targetElementId,
            bool executeOnSave)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            ControlId = controlId ?? throw new ArgumentNullException(nameof(controlId));
            TargetId = targetId ?? throw new ArgumentNullException(nameof(targetId));

            // Only the WPF Rect.Empty value is refused. A zero-sized rectangle at a real position
            // is not equal to Rect.Empty and passes.
            if (targetControlScreenRectangle == Rect.Empty)
            {
                throw new ArgumentException(nameof(targetControlScreenRectangle));
            }

            TargetControlScreenRectangle = targetControlScreenRectangle;
            // TargetElementId is not checked and may be null.
            TargetElementId = targetElementId;            
            ExecuteOnSave = executeOnSave;
        }
    }
}

/*
 * Captures one target's identity, screen bounds and monitored value when it is built, so recorders
 * get a single object per event. The constructor asks the recorder dictionary whether the target's
 * type is recordable as an action. For other targets it takes the first value recorder registered
 * for that type and reads its monitored member once. Id, Name, ScreenRectangle, IsActionTarget and
 * RecordingValue are fixed after construction. TargetType, Control, IsAttached, ObjectId and
 * UniqueId are read from the wrapped target on every access.
 */
using System;
using System.Drawing;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using Torrovio.Applications.Recording.Recorders;
using Torrovio.Applications.Recording.Services;
using Torrovio.Recording.Shared;

namespace Torrovio.Applications.Recording.Models
{
    /// <summary>
    /// Wrapper class for storing target data common to all target.
    /// </summary>
    public class TargetData
    {
        /// <summary>
        /// Both arguments are required; a null one throws before any property is set.
        /// </summary>
        public TargetData(ITarget target, IRecorderDictionary recorderDictionary, bool createdForRecordableAction = false)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (recorderDictionary == null)
            {
                throw new ArgumentNullException(nameof(recorderDictionary));
            }

            Target = target;
            Id = target.Id;
            Name = target.Name;
            // Only targets implementing IBasicControlTarget have screen bounds; for any other
            // target the rectangle stays null.
            ScreenRectangle = (target as IBasicControlTarget)?.GetScreenRectangle();
            IsActionTarget = recorderDictionary.IsRecordableAction(target.GetType());
            CreatedForRecordableAction = createdForRecordableAction;

            // Action targets never get a RecordingValue, and it also stays null when no value
            // recorder is registered for the type. The value is read only here, so a later change
            // in the control is not reflected in this object.
            if (!IsActionTarget)
            {
                // Get the ValueMember for the target using the first IValueRecorder in the list.
                IValueRecorder monitoredRecorder = recorderDictionary.GetRecorders(target.GetType()).OfType<IValueRecorder>().FirstOrDefault();
                if (monitoredRecorder != null)
                {
                    RecordingValue = monitoredRecorder.GetMonitorMemberValue(target);
                }
            }
        }

        #region Properties

        /// <summary>
        /// The target associated with this data model.
        /// </summary>
        public ITarget Target { get; }

        /// <summary>
        /// The type of the target.
        /// </summary>
        public Type TargetType => Target.GetType();

        /// <summary>
        /// The control the target wraps.
        /// </summary>
        public IControl Control => Target.Control;

        /// <summary>
        /// Whether or not the target is currently attached.
        /// </summary>
        public bool IsAttached => Target.IsAttached;

        /// <summary>
        /// The ID of the target.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The name of the target.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The object ID of the target. Not guaranteed to persist across sessions.
        /// </summary>
        public string ObjectId => Target.ObjectId;

        /// <summary>
        /// A unique identifier for the target.
        /// </summary>
        public string UniqueId => Target.UniqueId;

        /// <summary>
        /// The un-translated rectangle/size of the target.
        /// </summary>
        public Rectangle? ScreenRectangle { get; }

        /// <summary>
        /// True, if the target is one that only supports a recordable action or false
        /// if the target is a value recorded target.
        /// </summary>
        public bool IsActionTarget { get; }

        /// <summary>
        /// Current value of the member being monitored on the target instance.
        /// </summary>
        public object RecordingValue { get; }

        /// <summary>
        /// True, if this <see cref="TargetData"/> was created for viewing an invalid
        /// recordable action target and is not to be considered a valid recorded target.
        /// </summary>
        public bool CreatedForRecordableAction { get; }

        #endregion
    }
}

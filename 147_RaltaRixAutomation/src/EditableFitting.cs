using System;
using System.Drawing.Design;
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
    /// <summary>
    /// A fitting whose value the user may type in on the block when it is not linked
    /// (as its <see cref="EditStyle"/> allows). The typed value stands as the default of the
    /// member; <see cref="DefaultText"/> is what the block shows while nothing is typed.
    /// </summary>
    public class EditableFitting : CustomFitting
    {
        #region [private members]
        private object mValue;
        #endregion

        #region [ctor]
        public EditableFitting(ComponentIdentity uniqueHostID, PropertyInfo info, FittingEditStyle fittingEditStyle, string name, string displayName, bool defaultSet, IServiceProvider serviceProvider)
            : this(uniqueHostID, info, fittingEditStyle, name, displayName, defaultSet, null, serviceProvider, null)
        {
        }

        public EditableFitting(ComponentIdentity uniqueHostID, PropertyInfo info, FittingEditStyle fittingEditStyle, string name, string displayName, bool defaultSet, UITypeEditor editor, IServiceProvider serviceProvider)
            : this(uniqueHostID, info, fittingEditStyle, name, displayName, defaultSet, editor, serviceProvider, null)
        {
        }

        public EditableFitting(ComponentIdentity uniqueHostID, PropertyInfo info, FittingEditStyle fittingEditStyle, string name, string displayName, bool defaultSet, UITypeEditor editor, IServiceProvider serviceProvider, ParameterPrototype prototype)
            : base(displayName, uniqueHostID, info, serviceProvider)
        {
            Construct(fittingEditStyle, name, defaultSet, editor, prototype);
        }

        public EditableFitting(ComponentIdentity inComponentId, PropertyInfo inMember, ComponentIdentity outComponentId, MemberInfo outMember, FittingEditStyle fittingEditStyle, string name, string displayName, bool defaultSet, IServiceProvider serviceProvider)
            : base(displayName, inComponentId, inMember, outComponentId, outMember, serviceProvider)
        {
            Construct(fittingEditStyle, name, defaultSet, null, null);
        }
        #endregion

        #region [events]
        /// <summary>
        /// Raised when the user gives the fitting a new value.
        /// </summary>
        public event ValueChangedEventHander ValueChanged;

        /// <summary>
        /// Raised when the value behind the fitting changed by other means than the block.
        /// </summary>
        public event ValueChangedEventHander UnderlyingValueChanged;

        /// <summary>
        /// Raised when the fitting may be edited, or no longer.
        /// </summary>
        public event AllowEditEventHandler AllowEditChanged;

        /// <summary>
        /// Raised when the typed value is taken back.
        /// </summary>
        public event EventHandler FittingReset;
        #endregion

        #region [properties]
        /// <summary>
        /// When the value may be typed in.
        /// </summary>
        public FittingEditStyle EditStyle { get; private set; }

        /// <summary>
        /// The text shown while no value is typed in.
        /// </summary>
        public string DefaultText { get; set; }

        /// <summary>
        /// Whether the fitting holds a typed value from the start.
        /// </summary>
        public bool StartAsEdited { get; set; }

        /// <summary>
        /// The editor the block offers for the value, if any.
        /// </summary>
        public UITypeEditor TypeEditor { get; private set; }

        /// <summary>
        /// The parameter whose default the fitting edits, if any.
        /// </summary>
        public ParameterPrototype Prototype { get; private set; }

        /// <summary>
        /// Whether the edited property is one of the host itself (and not of the instance it stands for).
        /// </summary>
        public bool PropertyOnHost { get; set; }

        /// <summary>
        /// Whether the block puts <see cref="EditedPrefix"/> before a typed value.
        /// </summary>
        public bool ShowEditedPrefix { get; set; }

        /// <summary>
        /// What the block puts before a typed value.
        /// </summary>
        public string EditedPrefix { get; set; } = "= ";

        /// <summary>
        /// The tool tip the block shows on a typed value.
        /// </summary>
        public string EditedToolTipText { get; set; }
        #endregion

        #region [public methods]
        /// <summary>
        /// Tells the fitting the user typed in <paramref name="newValue"/>.
        /// </summary>
        public virtual void OnValueChanged(object newValue)
        {
            object oldValue = mValue;
            mValue = newValue;
            StartAsEdited = true;
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, newValue));
        }

        /// <summary>
        /// Tells the fitting the typed value was taken back.
        /// </summary>
        public virtual void OnReset()
        {
            mValue = null;
            StartAsEdited = false;
            FittingReset?.Invoke(this, EventArgs.Empty);
        }

        public override void Dispose()
        {
            ValueChanged = null;
            UnderlyingValueChanged = null;
            AllowEditChanged = null;
            FittingReset = null;
            TypeEditor = null;
            Prototype = null;
            base.Dispose();
        }
        #endregion

        #region [protected methods]
        /// <summary>
        /// Tells the block the value behind the fitting is now <paramref name="newValue"/>.
        /// </summary>
        protected virtual void OnUnderlyingValueChanged(object newValue)
        {
            object oldValue = mValue;
            mValue = newValue;
            UnderlyingValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, newValue));
        }

        /// <summary>
        /// Tells the block whether the value may now be typed in.
        /// </summary>
        protected virtual void OnAllowEditChanged(bool allowEdit)
        {
            AllowEditChanged?.Invoke(this, new AllowEditEventArgs(allowEdit));
        }
        #endregion

        #region [private methods]
        private void Construct(FittingEditStyle editStyle, string defaultText, bool defaultSet, UITypeEditor editor, ParameterPrototype prototype)
        {
            EditStyle = editStyle;
            DefaultText = defaultText;
            StartAsEdited = defaultSet;
            TypeEditor = editor;
            Prototype = prototype;
            FittingBlockType = "RaltaRix.Automation.Design.ConnectionBlocks.EditableFittingBlock";
        }
        #endregion
    }
}

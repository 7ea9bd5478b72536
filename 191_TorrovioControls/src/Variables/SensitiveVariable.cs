/*
 * Keeps SensitiveData in a connectable variable that always reports itself as inherently sensitive
 * and asks to be encrypted when saved. It overrides both Value and ValueChanged. The setter swaps
 * the stored value under mValueLock and then raises this class's own event outside the lock.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Variables
{
    [
    ToolboxBitmap(typeof(SensitiveVariable), "ConnectableVariable.ico"),
    ToolboxItem(false),
    ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    DesignName("Sensitive"),
    DefaultConnectableMember(nameof(Value), System.Reflection.MemberTypes.Property),
    StartingMember(nameof(Value), System.Reflection.MemberTypes.Property),
    Scope(ConnectableScope.Local)
    ]
    public class SensitiveVariable : BaseVariable<SensitiveData>,
        ISensitiveControl
    {
        /// <summary>
        /// Indicates if data is inherently sensitive.
        /// </summary>
        [
        Description("Indicates if data is inherently sensitive."),
        Browsable(false),
        MemberVisibility(MemberVisibilityLevel.Hidden)
        ]
        public bool InherentlySensitive
        {
            get
            {
                // Always true; this type offers no way to turn the flag off.
                return true;
            }
        }

        /// <summary>
        /// Indicates if the variable value should be encrypted when saved to disk.
        /// </summary>
        [
        Description("Indicates if the variable value should be encrypted when saved to disk."),
        Browsable(true),
        DefaultValue(true),
        MemberVisibility(MemberVisibilityLevel.Hidden)
        ]
        public bool Encrypt { get; } = true;

        /// <summary>
        /// Declared here so that the overridden Value setter raises this event, and subscribers
        /// attach to it through the override.
        /// </summary>
        [Sensitive]
        public override event EventHandler<ValueChangedEventArgs<SensitiveData>> ValueChanged;

        [Sensitive]
        public override SensitiveData Value
        {
            get { return base.Value; }
            set
            {
                SensitiveData oldValue;
                lock (mValueLock)
                {
                    // The old and new values are swapped together under the lock, so the event
                    // receives the exact pair from this write.
                    oldValue = mValue;
                    mValue = value;
                }

                // Raised only when the values differ by SensitiveData's != operator. It is raised
                // outside the lock, so other threads are not blocked on mValueLock while handlers
                // run.
                if (oldValue != mValue)
                {
                    ValueChanged?.Invoke(this, new ValueChangedEventArgs<SensitiveData>(oldValue, mValue));
                }
            }
        }
    }
}

using System;
using System.ComponentModel;
using RaltaRix.Adapters.Text.DynamicProperties.HelperClasses;

namespace RaltaRix.Adapters.Text.DynamicProperties
{
    /// <summary>
    /// Wraps a property of an <see cref="IDynamicTypeDescriptor"/> for the property grid: the name and
    /// description come through the owner's localization, and the property is read-only when the
    /// owner's property command for it says so.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        private readonly object mOwner;
        private readonly PropertyDescriptor mBase;

        public DynamicPropertyDescriptor(object owner, PropertyDescriptor basePropertyDescriptor)
            : base(basePropertyDescriptor)
        {
            mOwner = owner;
            mBase = basePropertyDescriptor;
        }

        private PropertyCommand Command
        {
            get
            {
                var commands = mOwner.GetType().GetProperty("PropertyCommands")?.GetValue(mOwner, null) as PropertyCommands;
                return commands == null ? null : commands[mBase.Name];
            }
        }

        public override string DisplayName
        {
            get
            {
                var descriptor = mOwner as IDynamicTypeDescriptor;
                return descriptor == null ? mBase.DisplayName : descriptor.GetLocalizedName(mBase.DisplayName);
            }
        }

        public override string Description
        {
            get
            {
                var descriptor = mOwner as IDynamicTypeDescriptor;
                return descriptor == null ? mBase.Description : descriptor.GetLocalizedDescription(mBase.Description);
            }
        }

        public override Type ComponentType
        {
            get { return mBase.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get
            {
                var command = Command;
                return mBase.IsReadOnly || (command != null && command.ReadOnly);
            }
        }

        public override Type PropertyType
        {
            get { return mBase.PropertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return mBase.CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return mBase.GetValue(component);
        }

        public override void ResetValue(object component)
        {
            mBase.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            mBase.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return mBase.ShouldSerializeValue(component);
        }
    }
}

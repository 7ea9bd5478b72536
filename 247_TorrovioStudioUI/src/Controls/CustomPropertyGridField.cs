/*
 * A property grid field with two extra bindable flags and support for an RDP session. When the
 * parent grid preserves content, OnApplyTemplate rebinds the field's IsExpanded to the
 * definition's IsCustomExpanded. It also attaches a reset behavior when ResetContentEnabled is
 * set. The static constructor hooks the base read-only ShouldDisplayNestedProperties. Each change
 * to it recomputes ShouldDisplayChildProperties by asking the property's type converter whether it
 * can supply child properties.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

using Microsoft.Xaml.Behaviors;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Behaviors;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Behaviors;

using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// Adds custom properties to the Telerik PropertyGridField
    /// </summary>
    public class CustomPropertyGridField : PropertyGridField, IRdpSessionAwareControl
    {
        public CustomPropertyGridField() : base()
        {
            // Opts every instance in at construction, before any template is applied.
            RdpSessionSupport.SetEnabled(this, true);
        }

        /// <summary>
        /// Registered with no metadata, so it defaults to false and has no callback; it is written
        /// only from OnShouldDisplayNestedPropertiesChanged.
        /// </summary>
        public static readonly DependencyProperty ShouldDisplayChildPropertiesProperty = DependencyProperty.Register(nameof(ShouldDisplayChildProperties), typeof(bool), typeof(CustomPropertyGridField), null);

        public bool ShouldDisplayChildProperties
        {
            get => (bool)GetValue(ShouldDisplayChildPropertiesProperty);
            set => SetValue(ShouldDisplayChildPropertiesProperty, value);
        }

        /// <summary>
        /// Read only in OnApplyTemplate, so a change made after the template is applied has no
        /// effect until the template is applied again.
        /// </summary>
        public static readonly DependencyProperty ResetContentEnabledProperty = DependencyProperty.Register(nameof(ResetContentEnabled), typeof(bool), typeof(CustomPropertyGridField), new(default(bool)));

        public bool ResetContentEnabled
        {
            get => (bool)GetValue(ResetContentEnabledProperty);
            set => SetValue(ResetContentEnabledProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (IsContentPreservedParentPropertyGrid())
            {
                // Drops the binding the base set up on IsExpanded, so expansion state lives on the
                // definition instead.
                BindingOperations.ClearBinding(this, IsExpandedProperty);

                // The source is the DataContext as it is when the template is applied. With the
                // Explicit trigger, the definition's value flows into the field, but the field's
                // changes reach IsCustomExpanded only when UpdateSource is called on the binding.
                Binding isExpandedBinding = new(nameof(CustomPropertyDefinition.IsCustomExpanded))
                {
                    Source = this.DataContext,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit
                };

                SetBinding(IsExpandedProperty, isExpandedBinding);
            }

            if (ResetContentEnabled)
            {
                Interaction.GetBehaviors(this).Add(new CustomPropertyGridFieldResetEnabledBehavior());
            }
        }

        static CustomPropertyGridField()
        {
            // The read-only property is overridden through its key, with a default of false and a
            // callback for every change.
            ShouldDisplayNestedPropertiesProperty.OverrideMetadata(typeof(CustomPropertyGridField), new PropertyMetadata(defaultValue: false, propertyChangedCallback: OnShouldDisplayNestedPropertiesChanged), ShouldDisplayNestedPropertiesPropertyKey);
        }

        private static void OnShouldDisplayNestedPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CustomPropertyGridField field)
            {
                field.ShouldDisplayChildProperties = IsGetChildPropertiesSupported(field);
            }
        }

        /// <summary>
        /// Example: nested display off gives false. A descriptor with an ExpandableObjectConverter
        /// gives true, since that converter supports properties. A plain TypeConverter or a null
        /// converter gives false. The definition itself is passed as the converter's context.
        /// </summary>
        private static bool IsGetChildPropertiesSupported(PropertyGridField field)
        {
            if (!field.ShouldDisplayNestedProperties)
            {
                return false;
            }

            if (field.DataContext is PropertyDefinition propertyDefinition)
            {
                var ppropertyDescriptor = propertyDefinition.PropertyDescriptor;
                if (ppropertyDescriptor != null)
                {
                    var pconverter = ppropertyDescriptor.Converter;
                    return pconverter != null && pconverter.GetPropertiesSupported(propertyDefinition);
                }
            }

            // With no definition or descriptor to ask, nested display is allowed.
            return true;
        }

        private bool IsContentPreservedParentPropertyGrid()
        {
            // False when there is no parent grid or it is not a TelerikPropertyGrid.
            return ParentPropertyGrid is TelerikPropertyGrid { IsContentPreserved: true };
        }

        public bool RdpRemoteDisconnect { get; set; }
    }

}

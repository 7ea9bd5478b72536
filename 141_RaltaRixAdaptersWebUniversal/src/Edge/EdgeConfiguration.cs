/*
 * Holds the Edge-related settings of a UniversalWebAdapter as plain auto-properties with defaults,
 * and offers a reflection-based copier that moves same-named property values from one object to
 * another. The attributes on each property decide what a property grid shows and what designer
 * serialization writes. CopyProperties works through TypeDescriptor, so it sees the same property
 * set a designer sees rather than raw fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.Universal.Edge
{
    /// <summary>
    /// Serializable, with a custom type converter that a designer uses to present or convert an
    /// instance of this class.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EdgeConfigurationConverter))]

    public class EdgeConfiguration
    {
        #region Properties

        /// <summary>
        /// Hidden from the property grid; stays null until a caller assigns the owning adapter.
        /// </summary>
        [Browsable(false)] public UniversalWebAdapter UniversalWebAdapter { get; set; } = null;

        [Browsable(false)] public bool IsInitializing { get; set; } = false;

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public ExcludedProcessList ExcludedProcesses { get; set; } = null;        

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public bool EnableRuntimeSelfHealing { get; set; } = false;

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool EnableMatchInProcess { get; set; } = true;

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public int IdleTimeout { get; set; } = 200;

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool InjectSuspended { get; set; }

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public string IeRematchEvents { get; set; } = "ObjectReorder, ObjectValueChange";

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public int JavaInvokeTimeout { get; set; } = 5000;

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public int SendMessageTimeout { get; set; } = 10000;

        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool SuppressForegroundWindows { get; set; }

        /// <summary>
        /// Hidden from the property grid but still written by designer serialization, so a value
        /// set in code survives a designer save; the default is 0.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int WPFIdleTimeout { get; set; } = 0;

        #endregion Properties

        #region Methods

        /// <summary>
        /// For each property the source exposes through TypeDescriptor, looks up a destination
        /// property with the same name and copies the value when one exists and the name is not
        /// excluded. A property present on only one side is ignored. Source and destination can be
        /// different types, because properties are matched by name alone.
        /// </summary>
        public static void CopyProperties(object source, object destination)
        {
            // Names that are never copied, even when both objects expose them.
            List<string> exclusionList = new List<string>() { "Id", "ServiceContainer", "Site", "FullyQualifiedFileName", "Control" };

            PropertyDescriptorCollection sourceProperties = TypeDescriptor.GetProperties(source);

            foreach (PropertyDescriptor sourceProperty in sourceProperties)
            {
                string name = sourceProperty.Name;
                // The destination's property collection is fetched again for every source
                // property; a missing name yields null and that property is skipped.
                PropertyDescriptor destinationProperty = TypeDescriptor.GetProperties(destination)[name];
                if (destinationProperty != null && !exclusionList.Contains(name))
                {
                    // A failure reading or writing one property is traced under the WEB category
                    // with the exception type and property name. The loop then continues with the
                    // next property, so one bad value never stops the rest.
                    try
                    {
                        object value = sourceProperty.GetValue(source);
                        destinationProperty.SetValue(destination, value);
                    }
                    catch (Exception ex)
                    {
                        Diagnostic.TraceError(TraceCategory.WEB, $"{ex.GetType()} exception copying property {name}");
                    }
                }
            }
        }

        #endregion Methods
    }
}

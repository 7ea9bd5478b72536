/*
 * Event data naming the edited property, taken from the descriptor of the given definition, with
 * ToString returning that name.
 */
#nullable disable
using System;
using System.Diagnostics.CodeAnalysis;

using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Studio.UI.Controls
{
    [ExcludeFromCodeCoverage]
    public class PropertyGridEditedEventArgs : EventArgs
    {
        public PropertyGridEditedEventArgs(PropertyDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            // The definition must carry a PropertyDescriptor.
            PropertyName = definition.PropertyDescriptor.Name;
        }

        /// <summary>
        /// Leaves PropertyName null, so ToString also returns null.
        /// </summary>
        protected internal PropertyGridEditedEventArgs()
        {
        }

        public string PropertyName { get; }

        public override string ToString()
        {
            return PropertyName;
        }
    }
}

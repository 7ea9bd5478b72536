using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Text.DynamicProperties.HelperClasses
{
    /// <summary>
    /// Whether the property grid shows a property, and whether it may be edited there.
    /// </summary>
    [Serializable]
    public class PropertyCommand : IComparable
    {
        public PropertyCommand()
        {
        }

        public PropertyCommand(string name, bool visible, bool readOnly)
        {
            Name = name;
            Visible = visible;
            ReadOnly = readOnly;
        }

        public string Name { get; set; }

        public bool Visible { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>Commands sort by property name.</summary>
        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(Name, (obj as PropertyCommand)?.Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The property commands of an object; looked up by property name, null when there is none.
    /// </summary>
    [Serializable]
    public class PropertyCommands : List<PropertyCommand>
    {
        public PropertyCommand this[string name]
        {
            get { return Find(command => command.Name == name); }
        }
    }
}

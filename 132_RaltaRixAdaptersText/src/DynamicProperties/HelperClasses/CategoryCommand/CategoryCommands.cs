using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Text.DynamicProperties.HelperClasses.CategoryCommand
{
    /// <summary>
    /// Whether the property grid shows the properties of a category.
    /// </summary>
    [Serializable]
    public class CategoryCommand : IComparable
    {
        public CategoryCommand()
        {
        }

        public CategoryCommand(string category, bool visible)
        {
            Category = category;
            Visible = visible;
        }

        public string Category { get; set; }

        public bool Visible { get; set; }

        /// <summary>Commands sort by category name.</summary>
        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(Category, (obj as CategoryCommand)?.Category);
        }

        public override string ToString()
        {
            return Category;
        }
    }

    /// <summary>
    /// The category commands of an object; looked up by category, null when there is none.
    /// </summary>
    [Serializable]
    public class CategoryCommands : List<CategoryCommand>
    {
        public CategoryCommand this[string category]
        {
            get { return Find(command => command.Category == category); }
        }
    }
}

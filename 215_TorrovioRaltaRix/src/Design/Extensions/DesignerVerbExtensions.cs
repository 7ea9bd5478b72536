using System.ComponentModel.Design;

namespace Torrovio.RaltaRix.Design.Extensions;

public static class DesignerVerbExtensions
{
    /// <summary>
    /// The key used to store a verb's category in DesignerVerb.Properties.
    /// </summary>
    private const string CATEGORY = "Category";

    /// <summary>
    /// Adds a generic key / value property to this DesignerVerb's Properties dictionary.
    /// </summary>
    public static DesignerVerb WithProperty(this DesignerVerb verb,
                                            string key,
                                            object value)
    {
        // Assigning through the indexer overwrites an existing key instead of throwing; returning
        // verb allows chaining.
        verb.Properties[key] = value;
        return verb;
    }

    /// <summary>
    /// Adds a category to this DesignerVerb's Properties dictionary so that it will
    /// get placed in a category in the DesignerVerbCollection.
    /// </summary>
    public static DesignerVerb WithCategory(this DesignerVerb verb,
                                            string category)
    {
        // A second call replaces the earlier category.
        verb.Properties[CATEGORY] = category;
        return verb;
    }
}

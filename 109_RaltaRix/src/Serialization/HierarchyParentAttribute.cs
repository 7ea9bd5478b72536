/*
 * Markup attribute saying whether a property is a hierarchy parent. Yes and No are shared
 * instances, and Default is the same object as No. Equality and hashing depend only on
 * IsHierarchyParent, so any instance built with false counts as the default.
 */
using System;

namespace RaltaRix.Serialization;

/// <summary>
/// Specify if a user control property is to be considered as a Hierarchy parent.
/// Simply used as markup.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
[Serializable]
public sealed class HierarchyParentAttribute : Attribute
{
    public static readonly HierarchyParentAttribute Default;

    public static readonly HierarchyParentAttribute No;

    public static readonly HierarchyParentAttribute Yes;

    /// <summary>
    /// Is this property considered to be a Hierarchy parent?
    /// </summary>
    public readonly bool IsHierarchyParent;

    #region ctors

    static HierarchyParentAttribute()
    {
        Yes = new HierarchyParentAttribute(true);
        No = new HierarchyParentAttribute(false);
        // Default points to the No instance itself, not to a new one built with false.
        Default = No;
    }

    public HierarchyParentAttribute(bool isHierarchyParent)
    {
        IsHierarchyParent = isHierarchyParent;
    }
    #endregion

    public override bool Equals(object value)
    {
        bool bRet;
        // A reference match is checked first; after that, any HierarchyParentAttribute with the
        // same flag counts as equal.
        if (this == value)
        {
            bRet = true;
        }
        else if (value is HierarchyParentAttribute attr)
        {
            bRet = attr.IsHierarchyParent == IsHierarchyParent;
        }
        else
        {
            bRet = false;
        }
        return bRet;
    }

    /// <summary>
    /// The hash comes from the flag alone, so instances that are equal always hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return IsHierarchyParent.GetHashCode();
    }

    /// <summary>
    /// True for every instance whose flag is false, because Equals compares values.
    /// </summary>
    public override bool IsDefaultAttribute()
    {
        return Equals(Default);
    }
}

/*
 * Attribute marking a property as a list of named controls, and flagging whether that list is the
 * hierarchy link.
 */
using System;

namespace RaltaRix.Serialization;

/// <summary>
/// Marks properties considered to contain lists of named controls
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class ControlListAttribute : Attribute
{
    /// <summary>
    /// Is this the Hierarchy feature to tie controls together?
    /// </summary>
    public bool IsHierarchy { get; private set; }
    #region ctors

    /// <summary>
    /// The parameterless form treats the list as the hierarchy link.
    /// </summary>
    public ControlListAttribute()
    {
        IsHierarchy = true;
    }

    public ControlListAttribute(bool isHierarchy)
    {
        IsHierarchy = isHierarchy;
    }
    #endregion
}

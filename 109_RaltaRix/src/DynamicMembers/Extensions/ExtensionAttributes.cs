/*
 * Two class-level attributes: one marks a class as extending a specific component, identified by a
 * ComponentIdentity built from a string id, and the other marks a class as extending a type given
 * by its name.
 */
using System;
using RaltaRix.Design;

namespace RaltaRix.DynamicMembers.Extensions
{
  /// <summary>
  /// Defines whether or not a component is extendable.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ExtendComponentAttribute : Attribute
  {
    /// <summary>
    ///Constructs ExtendComponentAttribute from component id
    /// </summary>
    /// <param name="componentId"></param>
    public ExtendComponentAttribute(string componentId)
    {
      // The string is wrapped once at construction, so every read of ComponentId yields the same
      // ComponentIdentity instance.
      ComponentId = new ComponentIdentity(componentId);
    }
    
    /// <summary>
    /// Gets the component id that can be extended
    /// </summary>
    public ComponentIdentity ComponentId {get; private set;}
  }

  /// <summary>
  /// Defines whether or not a type name is extended.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ExtendTypeAttribute : Attribute
  {
    /// <summary>
    /// Initializes the ExtendTypeAttribute
    /// </summary>
    /// <param name="typeExtended"></param>
    public ExtendTypeAttribute(string typeExtended)
    {
      // The target is kept as a name string, so no Type object is resolved when the attribute is
      // constructed.
      TypeExtended = typeExtended;
    }

    /// <summary>
    /// Gets the type name the class extends.
    /// </summary>
    public string TypeExtended { get; private set; }
  }
}

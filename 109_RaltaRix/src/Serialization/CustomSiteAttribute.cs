/*
 * Names the SiteCreator type to use for a decorated class, held in SiteCreatorClass.
 */
using System;

namespace RaltaRix.Serialization;

/// <summary>
/// Specifies the Site Creator class to use with the class decorated with this attribute - must be passed to the SerializationHelper serialize/deserialize calls
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class CustomSiteAttribute : Attribute
{
    public readonly Type SiteCreatorClass;

    //constructors

    /// <param name="siteCreatorClass">The type of the SiteCreator object to use with this class</param>
    public CustomSiteAttribute(Type siteCreatorClass)
    {
        // The type is required, so the attribute always carries a non-null SiteCreatorClass.
        if (siteCreatorClass == null)
        {
            throw new ArgumentNullException("siteCreatorClass");
        }
        SiteCreatorClass = siteCreatorClass;
    }
}

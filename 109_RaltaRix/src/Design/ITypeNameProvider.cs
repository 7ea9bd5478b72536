/*
 * Provides an assembly name and the list of its type names. Display name, description and bitmap
 * are each looked up by a type name string.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region ITypeNameProvider

    public interface ITypeNameProvider
    {
        AssemblyName AssemblyName { get; }
        List<string> TypeNames { get; }
        string GetDisplayName( string typeName );
        string GetDescription( string typeName );
        Bitmap GetBitmap( string typeName );
    }

    #endregion
}

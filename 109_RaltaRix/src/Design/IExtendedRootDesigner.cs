/*
 * Root-designer contract exposing three read-only flags that report whether a paste, the
 * deserialization step of a paste, or a copy is under way.
 */
#region Using directives

using System.ComponentModel.Design;
using VeracodeAttributes;

#endregion

namespace RaltaRix.Design
{
    #region IExtendedRootDesigner

    /// <summary>
    /// Implemented on designers, note this interface derives from
    /// IRootDesigner, since there is no reason to implement this
    /// interface on the component designers.
    /// </summary>
    public interface IExtendedRootDesigner : IRootDesigner
    {
        bool Pasting { get; }
        bool PasteDeserializing { get; }
        bool Copying { get; }
    }

    #endregion
}

/*
 * Contract through which a component supplies a suffix string that is appended to its tray label.
 */
#region Using directives

using VeracodeAttributes;

#endregion

namespace RaltaRix.Design
{
    #region IExtendedComponentTrayName

    /// <summary>
    /// Identifies a tray label that should be appended with additional notation.
    /// </summary>
    public interface IExtendedComponentTrayName
    {
        string Suffix { get; }
    }

    #endregion
}

/*
 * Declares a single callback, OnInitialCreate, with no parameters and no return value. The
 * implementer therefore receives no information about which tray added it.
 */
#region Using directives

using VeracodeAttributes;

#endregion

namespace RaltaRix.Design
{
    #region INotifyToolCreate

    /// <summary>
    /// This interface is implemented by tool components to indicate 
    /// that they must be notified only once when first added to a tray.
    /// </summary>
    public interface INotifyToolCreate
    {
        void OnInitialCreate();
    }

    #endregion
}

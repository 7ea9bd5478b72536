/*
 * Contract for objects that carry a readable and writable IsExternal flag.
 */
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region IExternalizable

    public interface IExternalizable
    {
        bool IsExternal
        { get; set; }
    }
    #endregion

}

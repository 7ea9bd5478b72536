/*
 * Reports that a component's type names changed. The second overload adds a flag for whether
 * static methods are included.
 */
using System.ComponentModel;
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region ITypeNameChangeService

    public interface ITypeNameChangeService
    {
        void OnTypeNamesChanged(IComponent component);
        void OnTypeNamesChanged(IComponent component, bool includeStaticMethods);
    }

    #endregion
}

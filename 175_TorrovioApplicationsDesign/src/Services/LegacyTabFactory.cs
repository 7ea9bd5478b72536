/*
 * Creates adapter designer tabs from a given type by reflection.
 */
using System;
using RaltaRix.Adapters.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
#pragma warning disable SA1206 // Declaration keywords should follow order
    [Service(typeof(ILegacyTabFactory), ServiceType = ServiceType.DesignComponent, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    #pragma warning restore SA1206 // Declaration keywords should follow order
    public class LegacyTabFactory : ILegacyTabFactory
    {
        #region Public Methods .............................

        public IAdapterDesignerControlTab CreateTab(Type tabType)
        {
            if (tabType == null)
            {
                throw new ArgumentNullException(nameof(tabType));
            }

            // The type needs a public parameterless constructor, and a type that does not
            // implement IAdapterDesignerControlTab makes the cast throw InvalidCastException.
            var newTab = (IAdapterDesignerControlTab)Activator.CreateInstance(tabType);
            return newTab;
        }

        #endregion
    }
}

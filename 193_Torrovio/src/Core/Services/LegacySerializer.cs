/*
 * Adapts the static Serializer to an injectable service. Each call checks the navigator, then
 * hands it to Serializer together with the injected container and the remaining arguments.
 */
namespace Torrovio.Core.Services
{
    using System;
    using RaltaRix;
    using global::RaltaRix.Serialization;
    using Torrovio.Shared;
    using System.Xml.XPath;

    /// <summary>
    /// Defines the legacy serializer service.
    /// </summary>
    [Service(typeof(ILegacySerializer), ServiceType.Local, SupportedContainers.RuntimeBuilderContainer | SupportedContainers.StandardComponentClassLoadContainer | SupportedContainers.RuntimeContainer | SupportedContainers.Designer | SupportedContainers.Studio)]
    public class LegacySerializer : ILegacySerializer
    {
        private readonly IDIContainer mDIContainer;

        public LegacySerializer(IDIContainer diContainer)
        {
            mDIContainer = diContainer;
        }

        /// <inheritdoc/>
        public object ReadObject(XPathNavigator navigator, bool isContent)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            // Only the navigator is checked; isContent goes through unchanged, and Serializer
            // decides what it selects.
            return Serializer.ReadObject(navigator, isContent, mDIContainer);
        }

        /// <inheritdoc/>
        public void ReadList(XPathNavigator navigator, object listObject)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }

            // listObject is passed through unchecked; note that the argument order differs from
            // ReadObject, with the container placed before the target list.
            Serializer.ReadList(navigator, mDIContainer, listObject);
        }
    }
}

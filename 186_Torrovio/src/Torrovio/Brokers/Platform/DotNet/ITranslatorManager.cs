using System;
using Translators.DotNet.Common;
using RaltaRix.Translators.DotNet.Virtual;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// Interface for managing translators
    /// </summary>
    public interface ITranslatorManager
    {
        /// <summary>
        /// Adds a collection of supported translators
        /// </summary>
        /// <param name="supportedTranslators">The translators to add</param>
        void AddConfiguredTranslators(DotNetTranslator[] supportedTranslators);

        /// <summary>
        /// Whether a translator is available for the given control instance
        /// </summary>
        /// <param name="o">The control instance to check for translator support</param>
        /// <returns>Whether a translator is found</returns>
        bool Supports(object o);

        /// <summary>
        /// Called to obtain a translator instance for the given control instance
        /// </summary>
        /// <param name="o">Object for which a translator instance is required</param>
        /// <returns>Translator instance or null</returns>
        CVirtualControlTranslator GetTranslator(Object o);
    }
}

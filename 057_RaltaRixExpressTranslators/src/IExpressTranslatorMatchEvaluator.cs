using System;
using RaltaRix.Adapters.ExpressTranslators;

namespace RaltaRix.ExpressTranslators
{
    /// <summary>
    /// Used by external software, overriding an ExpressTranslator as a factory
    /// for custom ExpressTranslator selection for the built-in ExpressTranslator factory.
    /// </summary>
    public interface IExpressTranslatorMatchEvaluator
    {
        /// <summary>
        /// The built-in logic that determines which remote IExpressTranslator implementation should be
        /// instantiated on behalf of an ExpressContainer first looks for a score indicating the
        /// suitability of each IExpressTranslator to instantiate. This method is used to further refine
        /// the chances that a suitable ExpressTranslator is chosen. In the normal chain of calls,
        /// the BaseExpressTranslator has to say that an ExpressTranslator knows about the string names,
        /// and if there is a match by string name, this method will be called to also
        /// rule on the match.
        /// </summary>
        /// <param name="container">Allows access to information about what control (type, text, and version)
        /// for which an ExpressTranslator might want to instantiate.</param> 
        /// <param name="nativeTypeName">The type name of the native control.</param> 
        /// <param name="nativeVersion">The version number of the native control.</param> 
        /// <param name="expressTranslatorType">The type of IExpressTranslator.</param> 
        /// <returns>The match score.</returns>
        public int GetTranslatorMatchScore(IExpressContainer container, string nativeTypeName, string nativeVersion,
            Type expressTranslatorType);
    }
}

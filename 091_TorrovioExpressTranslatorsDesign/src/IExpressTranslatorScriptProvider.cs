using Torrovio.Design.Services;

namespace Torrovio.ExpressTranslators.Design
{
    /// <summary>
    /// Provides the scripts of the project's express translators and extensions.
    /// </summary>
    public interface IExpressTranslatorScriptProvider : IScriptProvider
    {
    }
}

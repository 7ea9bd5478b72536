namespace Torrovio.Brokers.Platform.DotNet
{
  using RaltaRix.Translators.DotNet.Virtual;

  /// <summary>
  /// The manager responsible for finding translators for controls.
  /// </summary>
  public interface ITranslatorManager
  {
    /// <summary>
    /// Add the given configured translators.
    /// </summary>
    /// <param name="supportedTranslators">The translators to use.</param>
    void AddConfiguredTranslators(DotNetTranslator[] supportedTranslators);

    /// <summary>
    /// Checks if the a given object is supported by this manager.
    /// </summary>
    /// <param name="o">The object to check.</param>
    /// <returns>True if the object is supported; false otherwise.</returns>
    bool Supports(object o);

    /// <summary>
    /// Gets the translator for the given object.
    /// </summary>
    /// <param name="o">The object for which to get the translator.</param>
    /// <returns>The translator instance.</returns>
    CVirtualControlTranslator GetTranslator(object o);
  }
}

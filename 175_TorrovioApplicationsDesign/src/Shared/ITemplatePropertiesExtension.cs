using System.Collections.Generic;

namespace Torrovio.Applications.Shared.Design.Services
{
  /// <summary>
  /// An extension of one designer type's template: from the replacements a template is made with, it
  /// derives the values injected into the template properties JSON object.
  /// </summary>
  public interface ITemplatePropertiesExtension
  {
    /// <summary>
    /// Gets values to inject into the template properties JSON object.
    /// </summary>
    /// <param name="designerType">The designer type the template makes.</param>
    /// <param name="replacements">The template's replacements, by token name, escaped.</param>
    /// <returns>Dictionary of values to inject (escaped), or null when none are.</returns>
    IDictionary<string, string> GetValues(string designerType, IReadOnlyDictionary<string, string> replacements);
  }
}

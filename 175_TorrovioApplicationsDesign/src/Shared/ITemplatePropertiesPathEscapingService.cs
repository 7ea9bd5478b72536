namespace Torrovio.Applications.Shared.Design.Services
{
  /// <summary>
  /// Escapes paths for, and unescapes them from, the string values of the template properties JSON object.
  /// </summary>
  public interface ITemplatePropertiesPathEscapingService
  {
    /// <summary>
    /// Escapes a path to stand in a JSON string value; null stays null.
    /// </summary>
    string Escape(string path);

    /// <summary>
    /// Unescapes a path taken from a JSON string value; null stays null.
    /// </summary>
    string Unescape(string path);
  }
}

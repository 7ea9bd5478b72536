using Newtonsoft.Json;
using Torrovio.Core.Shared;

namespace Torrovio.Applications.Shared.Design.Services
{
  /// <summary>
  /// Escapes paths the way a JSON string value holds them (backslashes and quotes escaped).
  /// </summary>
  [Registration(RegistrationType.Singleton, typeof(ITemplatePropertiesPathEscapingService))]
  public class TemplatePropertiesPathEscapingService : ITemplatePropertiesPathEscapingService
  {
    public string Escape(string path)
    {
      if (path == null)
        return null;

      // The JSON literal without its quotes.
      string literal = JsonConvert.ToString(path);
      return literal.Substring(1, literal.Length - 2);
    }

    public string Unescape(string path)
    {
      if (path == null)
        return null;

      return JsonConvert.DeserializeObject<string>("\"" + path + "\"");
    }
  }
}

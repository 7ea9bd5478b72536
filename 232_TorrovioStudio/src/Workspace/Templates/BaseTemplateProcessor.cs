using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Expands the tokens of a template's file: a token is a name between dollar signs (<c>$path$</c>). Each token of a
    /// name given takes its value (none: empty), escaped as the text of the XML attribute the Studio's files keep a value
    /// in, or as given where the name is raw; tokens of other names stay as they are.
    /// </summary>
    public abstract class BaseTemplateProcessor : ITemplateProcessor
    {
        private static readonly Regex sToken = new Regex(@"\$(\w+)\$");

        public string Expand(string content, IDictionary<string, string> replacements, IEnumerable<string> rawValues)
        {
            if (string.IsNullOrEmpty(content) || replacements == null || replacements.Count == 0)
            {
                return content;
            }

            var raw = new HashSet<string>(rawValues ?? Enumerable.Empty<string>());
            return sToken.Replace(content, token =>
            {
                var name = token.Groups[1].Value;
                if (!replacements.TryGetValue(name, out var value))
                {
                    return token.Value;
                }

                return (raw.Contains(name) ? value : SecurityElement.Escape(value)) ?? string.Empty;
            });
        }

        public abstract char[] GetInvalidChars();
    }
}

/*
 * Declares expanding content with a replacement map into a string, and listing invalid characters.
 */
using System.Collections.Generic;

namespace Torrovio.Studio.Workspace.Templates
{
    public interface ITemplateProcessor
    {
        string Expand(string content, IDictionary<string, string> replacements);
        char[] GetInvalidChars();

    }


}

/*
 * Loads prompt templates from embedded resources and turns raw AI completions into usable code.
 * SanitizeResponse runs a fixed pipeline: HTML-decode, GetCode to cut out the last fenced block of
 * the requested type, CleanupRaslBraces, CleanUpRaslOutParams, then trimming. CleanupRaslBraces
 * drops surplus closing braces, escapes stray quotes and, through ProcessEndBraces, adds missing
 * closing braces inside the JSON "Rasl" string value. CleanUpRaslOutParams then strips out
 * parameters from plain statements. The RASL is treated as sitting inside a JSON string, so its
 * newlines are the two characters backslash and n and its own string quotes appear as \".
 * CleanupRaslBraces hands its endPos to CleanUpRaslOutParams, so the two must run in that order on
 * the same text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using RaltaRix.Utils.Extensions;
using Torrovio.AI.Services;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.AI.Services;

[RaltaRix.Service(typeof(IPromptHelper), RaltaRix.ServiceType.Dependency)]
public class PromptHelper : IPromptHelper
{
    #region Constructor

    private readonly IFileService mFileService;
    private readonly IAssemblyLoaderService mAssemblyLoaderService;
    private readonly ILogger mLogger;

    public PromptHelper(IFileService fileService, IAssemblyLoaderService assemblyLoaderService, ILogger logger)
    {
        mFileService = fileService;
        mAssemblyLoaderService = assemblyLoaderService;
        mLogger = logger;
    }

    #endregion

    /// <summary>
    /// New section start marker for multi-request prompts.
    /// </summary>
    /// <returns>New section start marker.</returns>
    public string GetNewSection() =>
        Environment.NewLine + Environment.NewLine + "\"\"\"" + Environment.NewLine + Environment.NewLine;

    /// <summary>
    /// Gets prompt file contents.
    /// </summary>
    /// <param name="fileName">Embedded resource name.</param>
    /// <param name="folder">Folder containing prompt files.</param>
    /// <param name="nameSpace">Namespace for Pools.</param>
    /// <returns>Prompt text.</returns>
    /// <exception cref="ArgumentNullException">Missing filename.</exception>
    public string GetPrompt(string fileName, string folder = @"AI\Prompts\", string nameSpace = "AI.Prompts")
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        // Prompts are always read from this one fixed assembly, whatever nameSpace is passed.
        const string assemblyName = "Torrovio.Autopilot.Design";

        var assembly = mAssemblyLoaderService.LoadByName(assemblyName);
        // Example: fileName "x.txt" with the default nameSpace gives
        // "Torrovio.Autopilot.Design.AI.Prompts.x.txt".
        var resourceName = assemblyName + "." + nameSpace + "." + fileName;
        using (Stream stream = assembly.Assembly.GetManifestResourceStream(resourceName))
        {
            using (var textReader = new StreamReader(stream))
            {
                var prompt = textReader.ReadToEnd();
                return prompt;
            }
        }

    }

    public string SanitizeResponse(string response, string codeType)
    {
        if (string.IsNullOrWhiteSpace(response))
        {
            throw new ArgumentNullException(nameof(response));
        }

        if (string.IsNullOrWhiteSpace(codeType))
        {
            throw new ArgumentNullException(nameof(codeType));
        }

        // Decoding first turns entities such as &quot; into real characters, so the quote and
        // brace scanning below sees them.
        response = WebUtility.HtmlDecode(response);

        // clean up start and end
        response = GetCode(response, codeType);

        // endPos is where the RASL value ends in the rebuilt text, and only the next step consumes
        // it.
        response = CleanupRaslBraces(response, out var endPos);

        response = CleanUpRaslOutParams(response, endPos);

        // Leftover line breaks from around the fenced block are removed first, then any other
        // surrounding whitespace.
        response = response.Trim('\n');
        response = response.Trim();
        return response;
    }

    #region Private Methods

    /// <summary>
    /// Extract code from an AI response.
    /// </summary>
    /// <param name="response">AI response to extract from.</param>
    /// <param name="codeType">Code type to search for.</param>
    /// <returns>Code </returns>
    private string GetCode(string response, string codeType)
    {
        // first look for the last occurrence of the codetype marker "```[codeType"
        // this allows extranious comments to be ignored.
        var end = response.LastIndexOf("```" + codeType, StringComparison.Ordinal);

        if (end == -1)
        {
            return response; // give up - assume is non-code already
        }

        // Only the text after the last fence of this type is kept, so earlier fences and
        // commentary are dropped.
        response = response.Substring(end + "```".Length + codeType.Length);

        // Search for the end of the code "```" ignoring "```codeType" marker
        var regExResult = Regex.Match(response, "(?<!" + codeType + ")```");
        // The closing fence is the first ``` not directly preceded by codeType; with none,
        // everything after the opening marker is kept. Example: codeType "json" and "see
        // ```json\n{}\n``` done" yield "\n{}\n".
        if (!regExResult.Success)
        {
            return response;
        }

        response = response.Substring(0, regExResult.Index);

        return response;
    }

    /// <summary>
    /// Remove erroneous closing brace(s) at end of an AI generated RASL.
    /// </summary>
    /// <param name="raslText">RASL text from AI (with possible JSON prefix).</param>
    /// <param name="endPos">End pos of RASL extracted from JSON. Usually quote, but Copilot not always consistent.</param>
    /// <returns>Cleaned RASL (including JSON prefix).</returns>
    private string CleanupRaslBraces(string raslText, out int endPos)
    {
        // endPos stays -1 only when no "Rasl" field is found, which makes the out-param step give
        // up too.
        endPos = -1;
        int braceCount = 0;
        bool isEscaped = false, isInString = false;
        bool isEnd = false;

        // Get any preceding JSON text
        var sb = GetUpToRaslText(raslText, out var raslStartPos);
        if (raslStartPos < 0)
        {
            return raslText; // Give up - RASL probably not within JSON. Or maybe there's a bug...
        }

        // endPos walks the original text from the first RASL character, while sb collects the
        // output built so far.
        endPos = raslStartPos;

        // Process RASL text looking for final } or end quote
        while (endPos < raslText.Length)
        {
            char ch = raslText[endPos];

            switch (ch)
            {
                // Braces inside RASL string literals are not counted.
                case '{':
                    if (!isInString)
                    {
                        braceCount++;
                        isEscaped = false;
                    }
                    break;
                case '}':
                    if (!isInString)
                    {
                        braceCount--;
                        isEscaped = false;
                        // Extra closing brace at end? (We've gone below zero) - drop it
                        if (braceCount < 0)
                        {
                            braceCount = 0;
                            // The surplus brace is never appended because continue skips the
                            // append below; example: "a{b}}" followed by the end quote becomes
                            // "a{b}".
                            endPos++;
                            continue;
                        }
                    }
                    break;
                case '\\':
                    // Two backslashes in a row cancel, so only an odd run escapes the next
                    // character.
                    isEscaped = !isEscaped;
                    break;
                case '"':
                    // An escaped quote opens or closes a RASL string literal, inside which braces
                    // are ignored.
                    if (isEscaped)
                    {
                        isInString = !isInString;
                        isEscaped = false;
                    }
                    else
                    {
                        // This might be the final end quote (which we should keep)
                        // Or just an unescaped quote from the AI (which we should fix)
                        // Check the next character
                        
                        // Also, the end character might not be an unescaped quote!
                        //      Copilot __sometimes__ produces JSON with unescaped quotes and a missing end quote :( 
                        char nextCh = NextChar(raslText, endPos);

                        // An unescaped quote followed by end of text, a real newline or a comma
                        // counts as the closing quote of the JSON value. Any other unescaped quote
                        // gets a backslash appended before it and is treated as a RASL string
                        // boundary.
                        if (nextCh == '\0' || // Reached end of string
                            nextCh == '\n' || // Possible Rasl text continuation - though quotes should be escaped
                            nextCh == ',') // There are instructions after this
                        {
                            isEnd = true;
                        }
                        else
                        {
                            isInString = !isInString;
                            sb.Append('\\'); // Escape quote
                        }
                    }
                    break;
                default:
                    isEscaped = false;
                    break;
            }

            if (isEnd)
            {
                // Missing closing braces are only looked for when opening braces still outnumber
                // closing ones at the end quote.
                if (braceCount > 0)
                {
                    ProcessEndBraces(sb);
                }
                int tailPos = endPos;
                // endPos becomes the end quote's position in the rebuilt text, which can differ
                // from the original after dropped or added characters; the quote and everything
                // after it are copied unchanged.
                endPos = sb.Length;
                sb.Append(raslText.Substring(tailPos));
                break;
            }

            sb.Append(ch);

            endPos++;
        }

        if (!isEnd)
        {
            // With no end quote found, the whole remainder counts as RASL and endPos is the end of
            // the rebuilt text.
            endPos = sb.Length;
        }

        return sb.ToString();
    }

    /// <summary>
    /// L0cate the last of any top-level statements marked with braces ({} blocks)
    /// Then detect if there are braces missing on the end of he statement
    /// Insert when required.
    /// Looks like: label, entryPoint, locals, globals
    /// </summary>
    /// <param name="sb">StringBuilder containing the Rasl</param>
    private void ProcessEndBraces(StringBuilder sb)
    {
        // Find start blocks
        var blocks = new List<TopLevelStatement>();
        // Positions are recorded against this snapshot, while insertions go into sb.
        string rasl = sb.ToString();
        // Each position is tested for entryPoint, label, locals and globals, preceded by a space
        // or by the two-character escaped newline; Pos points at the keyword itself.
        for (int pos = 0; pos < rasl.Length; pos++)
        {
            // Search for " entryPoint " (assuming previous statement has been terminated)
            if (IsTextAt("\\nentryPoint ", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("entryPoint",  pos + 2));  // + 2 for "\n"
            }
            else if (IsTextAt(" entryPoint ", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("entryPoint", pos + 1));  // + 1 for leading " "
            }
            else if (IsTextAt("\\nlabel ", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("label",  pos + 2));  // + 2 for "\n"
            }
            else if (IsTextAt(" label ", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("label", pos + 1));  // + 1 for leading " "
            }
            else if (IsTextAt("\\nlocals\\n", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("locals", pos + 2));  // + 2 for "\n"
            }
            else if (IsTextAt(" locals\\n", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("locals", pos + 1));  // + 1 for leading " "
            }
            else if (IsTextAt("\\nglobals\\n", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("globals", pos + 2));  // + 2 for "\n"
            }
            else if (IsTextAt(" globals\\n", rasl, pos))
            {
                blocks.Add(new TopLevelStatement("globals", pos + 1));  // + 1 for leading " "
            }
        }

        // Find last end block
        for (int index = blocks.Count - 1; index >= 0; index--)
        {
            // Walk from start of block till we find another block or the end
            var blockStart = blocks[index].Pos;
            // Blocks are handled from last to first, so an insertion into sb at blockEnd never
            // moves the snapshot positions still to be used for earlier blocks. A block runs up to
            // the next recorded keyword or to the end of the text.
            var blockEnd = index + 1 < blocks.Count ? blocks[index + 1].Pos : rasl.Length;

            int levelCount = 0, pos;  // At zero if all braces matched udder this block
            bool isEscaped = false,
                isInString = false;
            mLogger.LogDebug<PromptHelper>(RuntimeLoggerConsts.AI, $"Processing top-level statement '{blocks[index].Name}' from pos {blockStart} to {blockEnd}.");
            for (pos = blockStart; pos < blockEnd; pos++)
            {
                switch (rasl[pos])
                {
                    case '{':
                    {
                        if (isInString)
                        {
                            break;
                        }

                        levelCount++;
                        isEscaped = false;
                        break;
                    }
                    case '}':
                    {
                        if (isInString)
                        {
                            break;
                        }

                        levelCount--;
                        isEscaped = false;
                        break;
                    }
                    case '\\':
                    {
                        isEscaped = !isEscaped;
                        break;
                    }
                    case '"':
                    {
                        // Only escaped quotes toggle string state here; unescaped quotes are the
                        // JSON value's own delimiters and are ignored.
                        if (!isEscaped)
                        {
                            break;
                        }

                        isInString = !isInString;
                        isEscaped = false;
                        break;
                    }
                    default:
                    {
                        isEscaped = false;
                        break;
                    }
                }
            }

            // Example: an entryPoint block holding two "{" and one "}" leaves levelCount 1, so "}"
            // plus an escaped newline and two spaces is inserted where the next block starts. A
            // zero or negative count inserts nothing.
            if (levelCount > 0)
            {
                // Missing braces from a block - insert
                sb.Insert(blockEnd, new string('}', levelCount) + "\\n  ");
            }
        }
    }

    /// <summary>
    /// Remove extra "out" params as per Autopilot requirements.
    /// </summary>
    /// <param name="response">Response from AI to scan.</param>
    /// <param name="endPos">End pos of statement.</param>
    /// <returns>Updated response.</returns>
    private string CleanUpRaslOutParams(string response, int endPos)
    {
        // Uses the same marker search as CleanupRaslBraces, so both steps give up together; sb
        // starts with the JSON prefix.
        var sb = GetUpToRaslText(response, out var startPos);
        if (startPos < 0)
        {
            return response; // give up - assume is non-code already
        }

        // Extract statements
        string raslText = response.Substring(startPos, endPos - startPos);

        // Split on "\n" to locate each statement
        string[] statements = raslText.Split(new[] { "\\n" }, StringSplitOptions.None);

        // Now remove "out" params from method parameters
        string raslRegex = @"(?<prefix>[,(])\s*out\s+(?<param>([a-zA-Z_][a-zA-Z0-9_.]*)(\s+[a-zA-Z_][a-zA-Z0-9_.]*)?)";
        // The RASL between startPos and endPos is split on the two characters backslash and n, and
        // each piece is handled as one statement; endPos must not be before startPos.
        for (int index = 0; index < statements.Length; index++)
        {
            var statement = statements[index];

            // Skip blocks - allow user to add any "outs"
            if (statement.ContainsIgnoreCase("entryPoint")
                || statement.ContainsIgnoreCase("label")
                || statement.ContainsIgnoreCase("todo"))
            {
                continue;
            } 

            // A match is "out" after "(" or ",", followed by one or two dotted identifiers such as
            // a type and a name. Example: "Foo(a, out int b)" becomes "Foo(a)".
            var newValue = Regex.Replace(statement, raslRegex, match =>
            {
                var prefix = match.Groups["prefix"].Value;
                // Keep an opening parenthesis, drop a separating comma
                if (prefix == "(")
                {
                    return "(";
                }

                return "";
            });
            statements[index] = newValue;
        }

        // Put back together again
        raslText = string.Join("\\n", statements);

        // Prefix, rebuilt RASL and the unchanged text from endPos onwards are joined in that
        // order.
        sb.Append(raslText);
        sb.Append(response.Substring(endPos));

        return sb.ToString();
    }

    /// <summary>
    /// Appends JSON prefix text into a new StringBuilder.
    /// </summary>
    /// <param name="response">Response from AI to scan.</param>
    /// <param name="pos">Position of RASL field.</param>
    /// <returns>New StringBuilder containging prfix.</returns>
    private StringBuilder GetUpToRaslText(string response, out int pos)
    {
        // Capacity is sized to the whole response, since the callers append the rest of the text
        // to this builder.
        var sb = new StringBuilder(response.Length);

        // Extract RASL text (skip any JSON prefix)
        pos = response.IndexOf("\"Rasl\": \"", StringComparison.InvariantCulture);
        if (pos == -1)
        {
            return sb; // give up
        }

        // pos ends just past the value's opening quote; for {"Rasl": "x it is the index of x. The
        // match needs exactly one space after the colon.
        pos = pos + "\"Rasl\": \"".Length;
        sb.Append(response.Substring(0, pos)); // Store JSON Prefix

        return sb;
    }

    /// <summary>
    /// Returns nex character or '\0' if none.
    /// </summary>
    /// <param name="raslText">Text to search.</param>
    /// <param name="index">Position to search from.</param>
    /// <returns>Next character.</returns>
    private char NextChar(string raslText, int index)
    {
        // '\0' serves as the end-of-text sentinel that CleanupRaslBraces checks.
        if ((index + 1) >= raslText.Length)
        {
            return '\0';
        }

        return raslText[index + 1];
    }

    /// <summary>
    /// Checks whether a substring appears at a given position
    /// within a larger string, using case-sensitive comparison.
    /// </summary>
    /// <param name="searchFor">Substring to find.</param>
    /// <param name="input">String to search in.</param>
    /// <param name="pos">First character for substring.</param>
    /// <returns>True when matched.</returns>
    private bool IsTextAt(string searchFor, string input, int pos)
    {
        if (string.IsNullOrEmpty(input))
        {
            return false;
        }
        // An out-of-range position returns false instead of throwing; the comparison is ordinal,
        // character by character.
        if (pos < 0 || pos + searchFor.Length > input.Length)
        {
            return false;
        }
        return input.AsSpan(pos, searchFor.Length).SequenceEqual(searchFor.AsSpan());
    }

    /// <summary>
    /// Keyword name and start position recorded by ProcessEndBraces for each top-level block.
    /// </summary>
    private record TopLevelStatement(string Name, int Pos);

    #endregion
}

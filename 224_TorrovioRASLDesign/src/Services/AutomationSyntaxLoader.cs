/*
 * Loads RASL syntax for a designer file by swapping its extension to .rasl, reading that file
 * through the file service and parsing the text. A missing .rasl file always gives null. A parse
 * failure rethrows when throwOnError is true and gives null otherwise, so callers must handle both
 * outcomes.
 */
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.Shared;
using System;
using System.IO;

namespace Torrovio.RASL.Design.Services;

/// <summary>
/// Object responsible for loading an <see cref="AutomationSyntax"/> from a file.
/// </summary>
[ServiceAttribute(typeof(IAutomationSyntaxLoader), ServiceType.Singleton)]
public class AutomationSyntaxLoader : IAutomationSyntaxLoader
{
    private readonly IFileService mFileService;
    private readonly IParser mParser;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationSyntaxLoader"/> class with the specified parameters.
    /// </summary>
    /// <param name="fileService">Object used to interact with files.</param>
    /// <param name="parser">Object used to parse RASL into a <see cref="AutomationSyntax"/></param>
    public AutomationSyntaxLoader(IFileService fileService, IParser parser)
    {
        mFileService = fileService;
        mParser = parser;
    }

    /// <inheritdoc />
    public AutomationSyntax LoadSyntax(string filePath, bool throwOnError = true)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        // Any extension on the input is replaced, so Orders/Main.xml becomes Orders/Main.rasl and
        // callers can pass the designer file path directly.
        string raslPath = Path.ChangeExtension(filePath, ".rasl");
        if (!mFileService.FileExists(raslPath))
        {
            return null;
        }

        // Reading happens outside the try block, so read errors propagate whatever throwOnError
        // says.
        string fileText = mFileService.ReadAllText(raslPath);
        try
        {
            return mParser.Parse(fileText, true);
        }
        catch
        {
            if (throwOnError)
            {
                throw;
            }

            return null;
        }
    }
}

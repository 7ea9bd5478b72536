using Torrovio.Autopilot.Design.Services;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// An application found for a name the user gave: how to start it, how sure the match is, and what a text
/// (HLLAPI) application further needs.
/// </summary>
public class ApplicationCandidate
{
    public string UserProvidedName { get; set; }

    public string ExecutablePath { get; set; }

    public string WorkingDirectory { get; set; }

    public string Arguments { get; set; }

    public FuzzyMatchConfidence Confidence { get; set; }

    public string HllDllPath { get; set; }

    public string HllApiFunctionName { get; set; }

    public string SessionFilePath { get; set; }
}

/*
 * Adds a rename map that starts empty and is get-only, so callers fill it rather than replace it.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels;

public class UpdateRaslResponse : RaslResponse
{
    /// <summary>
    /// OldName -> NewName
    /// </summary>
    public Dictionary<string, string> RenamedParameters { get; } = [];
}

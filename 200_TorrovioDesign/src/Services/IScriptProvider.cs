/*
 * Declares a script source: flags describing its behaviour, ownership checks by script id or by
 * file path, id lookup from a file path, source by id, and all script information with optional
 * cache use.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

/// <summary>
/// Defines a service that is able to provide Global Script information
/// </summary>
public interface IScriptProvider
{
    bool ModifiesMembers { get; }

    bool AddDeploymentSyntax { get; }

    bool IsAssociatedWithComponent { get; }

    bool OwnsScript(string scriptId);

    bool OwnsScriptFile(string filePath);

    string GetScriptId(string scriptFilePath);

    string GetSource(string scriptId);

    /// <summary>
    /// useCache defaults to false.
    /// </summary>
    IEnumerable<ScriptInfo> GetAllScriptInformation(bool useCache = false);
}

using System.Collections.Generic;
using RaltaRix;
using RaltaRix.ComponentModel;
using Torrovio.Applications.Shared.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Diagnostics.CodeAnalysis;

using adp = RaltaRix.Adapters.Windows;

namespace Torrovio.Applications.Design.Wizard
{
  /// <summary>
  /// Template properties extension that derives the Windows start method, target path and working
  /// directory from the template's "path" replacement.
  /// </summary>
  public class WindowsTemplateExtension : ITemplatePropertiesExtension
  {
    private readonly ITemplatePropertiesPathEscapingService mTemplatePropertiesPathEscapingService;
    private readonly ILogger mLogger;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="diProvider">Provides DI resolution.</param>
    public WindowsTemplateExtension(IDIProvider diProvider)
    {
      // Cache the logger
      this.mLogger = diProvider.GetInstance<ILogger>(); 
      this.mTemplatePropertiesPathEscapingService = diProvider.GetInstance<ITemplatePropertiesPathEscapingService>(); 
    }

    /// <summary>
    /// Gets values to inject into the template properties JSON object.
    /// </summary>
    /// <returns>Dictionary of values to inject.</returns>
    public IDictionary<string, string> GetValues(string designerType, IReadOnlyDictionary<string, string> replacements)
    {
      string path;
      // Without a "path" replacement there is nothing to resolve, and null means no values are
      // injected.
      if (!replacements.TryGetValue("path", out path))
        return null;

      // Resolution works on the unescaped path. Every value returned below is escaped again.
      string unescapedPath = mTemplatePropertiesPathEscapingService.Unescape(path);

      Dictionary<string, string> modifiedValues = new Dictionary<string, string>();

      ExpandableFilePath expandablePath = new ExpandableFilePath(unescapedPath);
      // The folder type is derived from the file path before resolution, so the resolver receives
      // a path with its folder already classified.
      expandablePath.Folder = ExpandableFilePath.GetFolderType(expandablePath.FilePath);

      adp::WindowsProcessStartMethod startMethod = default(adp::WindowsProcessStartMethod);
      string targetPath = null;
      string workingDirectory = null;
      string arguments = null;
      string error = null;
      // The resolver may rewrite expandablePath, so the returned "path" must be built from it
      // afterwards, not from the original replacement.
      if (!ResolveWindowsPathProperties(ref expandablePath, ref workingDirectory, ref startMethod, ref targetPath, ref arguments, ref error))
      {
        mLogger.LogError<WindowsTemplateExtension>(ApplicationsLoggerConsts.TEMPLATE, "Failed to resolve path properties for " + designerType + " designer type.  Error: " + error);
        return null;
      }

      string escapedPath = mTemplatePropertiesPathEscapingService.Escape(expandablePath.ToString());
      // "path" is only re-emitted when resolution changed its escaped form. An unchanged path
      // leaves the template's value as it was.
      if (escapedPath != path)
        modifiedValues.Add("path", escapedPath);

      string escapedTargetPath;
      // A target path produced by resolution wins. The template's own target_path is only used
      // when resolution left it blank or whitespace.
      if (string.IsNullOrWhiteSpace(targetPath) && replacements.TryGetValue("target_path", out escapedTargetPath))
        targetPath = mTemplatePropertiesPathEscapingService.Unescape(escapedTargetPath);

      string escapedStartMethodValue;
      // The same precedence applies to the start method: the template's start_method is only used
      // while the resolved value is still the enum default. Enum.Parse throws if the text is not a
      // member name.
      if ((startMethod == default(adp::WindowsProcessStartMethod)) && replacements.TryGetValue("start_method", out escapedStartMethodValue))
        startMethod = (adp::WindowsProcessStartMethod)Enum.Parse(typeof(adp::WindowsProcessStartMethod), escapedStartMethodValue);

      // On success these three keys are always added, even when resolution and the template left
      // them unset.
      modifiedValues.Add("start_method", startMethod.ToString());
      modifiedValues.Add("target_path", mTemplatePropertiesPathEscapingService.Escape(targetPath));
      modifiedValues.Add("working_directory", mTemplatePropertiesPathEscapingService.Escape(workingDirectory));
      return modifiedValues;
    }

    /// <summary>
    /// Resolves windows path attributes to prepare for extension of the template properties object with the returned data.
    /// </summary>
    /// <param name="expandablePath">Initial expandable path that will be injected to the windows path attribute.</param>
    /// <param name="workingDirectory">Working directory associated with the path to inject into the template properties.</param>
    /// <param name="startMethod">Start method associated with the path to inject into the template properties.</param>
    /// <param name="targetPath">Target path associated with the path to inject into the template properties.</param>
    /// <param name="arguments">Arguments associated with the path to inject into the template properties.</param>
    /// <param name="error">An error, if one occurred while resolving the path information.</param>
    /// <returns>True if the path information was resolved successfully, or false if not.</returns>
    [ExcludeFromCodeCoverage]
    protected virtual bool ResolveWindowsPathProperties(ref ExpandableFilePath expandablePath, ref string workingDirectory, ref adp::WindowsProcessStartMethod startMethod, ref string targetPath, ref string arguments, ref string error)
    {
      // Delegates to the Windows adapter designer's static resolver with the trailing flag set to
      // true. Overriding this method replaces resolution entirely.
      return global::RaltaRix.Adapters.Windows.Design.WindowsAdapterDesigner.ResolveWindowsPathProperties(ref expandablePath, ref workingDirectory, ref startMethod, ref targetPath, ref arguments, ref error, true);
    }
  }
}

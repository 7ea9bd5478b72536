/*
 * Resolves configuration paths for the diagnostics startup code by expanding placeholder segments,
 * normalizing the result to a full path without a trailing separator, and locating the install
 * folder and assembly directory. ExpandDirectoryPath splits a path on the platform separator and
 * rewrites each segment. A segment can be one of three fixed Torrovio names, a %NAME% that matches
 * an Environment.SpecialFolder, or a %NAME% environment variable. The injected file system service
 * decides existence checks in SafeDirectoryName and GetInstallFolder, while the logger records
 * misses and caught exceptions, usually returning an empty string instead of throwing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text;
using Torrovio.Diagnostics.Common;

namespace Torrovio.Diagnostics.Common.Startup.Services
{
  /// <summary>
  /// Provides service for common path methods.
  /// </summary>
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public class PathService : IPathService
  {
    private const string CLASS_NAME = nameof(PathService);
    /// <summary>
    /// Read only from the machine-level environment scope by GetProductPath, so a user or process
    /// variable of the same name is ignored.
    /// </summary>
    private const string TORROVIO_PRODUCT_ENV_VAR = "TORROVIO_PRODUCT_RUNTIME3";
    /// <summary>
    /// A segment counts as a variable only when this marker both starts and ends it, as in %TEMP%.
    /// </summary>
    private const string SPECIAL_VAR_IDENTIFIER = "%";

    private readonly IFileLoggerService mFileLoggerService;
    private readonly IFileSystemService mFileSystemService;

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="fileSystemService"><see cref="IFileSystemService">IFileSystemService</see></param>
    /// <param name="fileLoggerService"><see cref="IFileLoggerService"/></param>
    public PathService(IFileSystemService fileSystemService, IFileLoggerService fileLoggerService)
    {
      mFileSystemService = fileSystemService;
      mFileLoggerService = fileLoggerService;
    }

    // <summary>
    // Expands directory path that contains environment variables or Torrovio variables.
    // </summary>
    // <param name="unexpandedPath">Unexpanded path.</param>
    // <returns>Expanded path.</returns>
    public string ExpandDirectoryPath(string unexpandedPath)
    {
      var methodName = $"{CLASS_NAME}.ExpandDirectoryPath";

      // Buffer to build path
      var pathBuilder = new StringBuilder();

      var directorySeparatorChar = Path.DirectorySeparatorChar;
      if (directorySeparatorChar == '/')
      {
        mFileLoggerService.Warn($"Environment uses {directorySeparatorChar} for directory separator, configuration settings expects to use the same separator.", LogCategories.Default);
      }

      // Splitting only on the platform separator means a path written with the other separator
      // stays one segment and is left unexpanded.
      var segmentedPath = unexpandedPath.Split(directorySeparatorChar);

      foreach (var folderName in segmentedPath)
      {
        // Segments that match no variable form are copied through unchanged.
        var segment = folderName;
          
        if (IsTorrovioPathVariable(folderName))
        {
          // Handle Torrovio folder
          segment = ExpandTorrovioVariable(folderName);
        }
        else if (IsSpecialVariable(folderName))
        {
          // Every marker is removed, so "%APPDATA%" becomes "APPDATA" before the lookup.
          segment = folderName.Replace(SPECIAL_VAR_IDENTIFIER, string.Empty);
          // Special-folder names win over environment variables. On Windows "%ApplicationData%"
          // matches the enum member and goes to GetFolderPath, while "%APPDATA%" matches no member
          // and is read as an environment variable. A missing variable throws out of this method
          // uncaught.
          segment = IsEnvironmentSpecialFolder(segment) ? 
                        ExpandedEnvironmentSpecialFolderPath(segment) : 
                        ExpandEnvironmentVariable(segment);
        }

        pathBuilder.Append(segment);
        // A separator follows every segment, including the last; NormalizePath strips that
        // trailing one before returning.
        pathBuilder.Append(directorySeparatorChar);
      }

      // Check to see if the expanded path exists
      if (!Directory.Exists(pathBuilder.ToString()))
      {
        // A missing directory is only logged, so callers still receive the expanded path and must
        // handle its absence themselves.
        mFileLoggerService.Warn($"{methodName} Expanded directory path doesn't exist path:{pathBuilder}");
      }

      return NormalizePath(pathBuilder.ToString());
    }

    /// <summary>
    /// Combines paths.
    /// </summary>
    /// <param name="paths">Paths to combine.</param>
    /// <returns>Combined paths.</returns>
    public string CombinePath(params string[] paths)
    {
      return NormalizePath(Path.Combine(paths));
    }

    /// <summary>
    /// Gets File Name from file path.
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <returns>File name.</returns>
    public string GetFileName(string filePath)
    {
      return Path.GetFileName(filePath);
    }

    /// <summary>
    /// Normalize path.
    /// </summary>
    /// <param name="path">Path.</param>
    /// <returns>Normalized path.</returns>
    public string NormalizePath(string path)
    {
      // Null, empty and whitespace input is returned as given rather than passed to GetFullPath.
      if (string.IsNullOrWhiteSpace(path))
      {
        return path;
      }

      var localPath = Uri.TryCreate(path, UriKind.Absolute, out var uri) ? uri.LocalPath : path;
      // GetFullPath resolves relative input against the current working directory, and TrimEnd
      // removes any run of trailing primary or alternate separators.
      return Path.GetFullPath(localPath)
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// Returns the directory where file exists
    /// </summary>
    /// <param name="filePath">File Path</param>
    /// <returns>Directory</returns>
    public string SafeDirectoryName(string filePath)
    {
      var methodName = "PathService.SafeDirectoryName";
      var directory = string.Empty;
      // Null or empty input yields an empty string without touching the file system.
      if (string.IsNullOrEmpty(filePath))
      {
        return directory;
      }

      // The path must exist as either a file or a directory. For an existing directory,
      // GetDirectoryName returns its parent, not the directory itself.
      if (!mFileSystemService.FileExists(filePath) && !mFileSystemService.DirectoryExists(filePath))
      {
        mFileLoggerService.Warn(methodName + ": Specified '" + filePath + "' doesn't exist.");
        return directory;
      }

      try
      {
        directory = Path.GetDirectoryName(filePath);
      }
      catch (Exception ex)
      {
        // On an exception the empty initial value is returned, so callers see the same result as
        // for a missing path.
        mFileLoggerService.Error(methodName + ": Exception when getting directory name from specified path '" + filePath + "'", ex);
      }

      return directory;
    }

    /// <summary>
    /// Gets Torrovio install folder.
    /// </summary>
    /// <returns>The torrovio install folder path.</returns>
    public string GetInstallFolder()
    {
      var methodName = "PathService.GetInstallFolder";
      try
      {
        // GetProductPath throws when the variable is unset, and the catch below turns that into a
        // logged error and an empty result.
        var installFolder = GetProductPath();
        if (mFileSystemService.DirectoryExists(installFolder))
        {
          return installFolder;
        }

        mFileLoggerService.Error(methodName + ": Failed to get the install folder");
        return string.Empty;
      }
      catch (Exception exception)
      {
        mFileLoggerService.Error(methodName + ": Exception getting install folder", exception);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the assembly location.
    /// </summary>
    /// <param name="assembly">The current assembly.</param>
    /// <returns>The current assembly location as string.</returns>
    public string GetAssemblyLocation(Assembly? assembly)
    {
      var methodName = "PathService.GetAssemblyLocation";
      if (assembly == null)
      {
        mFileLoggerService.Error(methodName + ": Assembly is null");
        return string.Empty;
      }

      try
      {
        // Location is a plain file path; UriBuilder and UnescapeDataString turn URI-escaped
        // sequences such as %20 back into literal characters before the directory is taken.
        var codeBase = assembly.Location;
        var uriBuilder = new UriBuilder(codeBase);
        var path = Uri.UnescapeDataString(uriBuilder.Path);

        return Path.GetDirectoryName(path);
      }
      catch (Exception exception)
      {
        mFileLoggerService.Error(methodName + ": Exception getting assembly location", exception);
        return string.Empty;
      }
    }

    // Get Torrovio folder path and append trailing backslash
    private string GetProductPath()
    {
      // An unset or empty machine variable is treated as a configuration error and thrown to the
      // caller.
      var torrovioProductVariable = Environment.GetEnvironmentVariable(TORROVIO_PRODUCT_ENV_VAR, EnvironmentVariableTarget.Machine);
      if (string.IsNullOrEmpty(torrovioProductVariable))
      {
        throw new ApplicationException("Product environment variable TORROVIO_PRODUCT_RUNTIME3 is not defined.");
      }

      // Guarantees exactly one trailing separator, so "D:\App" becomes "D:\App\" while "D:\App\"
      // is left unchanged.
      if (!torrovioProductVariable.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        torrovioProductVariable += Path.DirectorySeparatorChar;
      }

      return torrovioProductVariable;
    }

    /// <summary>
    /// Each recognized name maps to its Environment.SpecialFolder root plus the same fixed
    /// subfolder. The comparison is case-insensitive, so "torrovioapplicationdata" also matches,
    /// and any other input is returned unchanged.
    /// </summary>
    private string ExpandTorrovioVariable(string variable)
    {
      var result = variable;
      if (variable.Equals("TorrovioCommonApplicationData",
        StringComparison.CurrentCultureIgnoreCase))
      {
        result = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera");
      }
      else if (variable.Equals("TorrovioApplicationData",
        StringComparison.CurrentCultureIgnoreCase))
      {
        result = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalrera");
      }
      else if (variable.Equals("TorrovioLocalApplicationData",
        StringComparison.CurrentCultureIgnoreCase))
      {
        result = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalrera");
      }

      return result;
    }

    /// <summary>
    /// Expands given environment variables
    /// </summary>
    /// <param name="variable">variable</param>
    /// <returns>expanded variable</returns>
    private string ExpandEnvironmentVariable(string variable)
    {
      // Reads the process-scope variable; an empty value is treated the same as a missing one,
      // logged, and thrown.
      var variableValue = Environment.GetEnvironmentVariable(variable);
      if (string.IsNullOrEmpty(variableValue))
      {
        var message = $"{CLASS_NAME}.{nameof(ExpandEnvironmentVariable)}: " +
                      $"'{SPECIAL_VAR_IDENTIFIER}{variable}{SPECIAL_VAR_IDENTIFIER}'" +
                      $" environment variable not found.";

        mFileLoggerService.Error(message);
        throw new ApplicationException(message);
      }

      return variableValue;
    }

    /// <summary>
    /// Expands environment special folders
    /// </summary>
    /// <param name="variable">variable</param>
    /// <returns>expanded variable</returns>
    private string ExpandedEnvironmentSpecialFolderPath(string variable)
    {
      // Matches by enum member name, case-insensitively, and returns the first match found. The
      // input is returned as given when nothing matches, although the caller only gets here after
      // IsEnvironmentSpecialFolder succeeds.
      foreach (Environment.SpecialFolder folderName in Enum.GetValues(typeof(Environment.SpecialFolder)))
      {
        if (variable.Equals(folderName.ToString(), StringComparison.CurrentCultureIgnoreCase))
        {
          return Environment.GetFolderPath(folderName);
        }
      }

      return variable;
    }

    private bool IsTorrovioPathVariable(string folderName)
    {
      // Must list the same three names that ExpandTorrovioVariable handles; a name added to only
      // one of them would be either never detected or passed through unexpanded.
      var isTorrovioVariable =
        folderName.Equals("TorrovioCommonApplicationData", StringComparison.CurrentCultureIgnoreCase) ||
        folderName.Equals("TorrovioApplicationData", StringComparison.CurrentCultureIgnoreCase) ||
        folderName.Equals("TorrovioLocalApplicationData", StringComparison.CurrentCultureIgnoreCase);

      return isTorrovioVariable;
    }

    private bool IsSpecialVariable(string folderName)
    {
      // A lone "%" satisfies both checks, leaving an empty name after the markers are removed.
      return folderName.StartsWith(SPECIAL_VAR_IDENTIFIER) && folderName.EndsWith(SPECIAL_VAR_IDENTIFIER);
    }

    private bool IsEnvironmentSpecialFolder(string folderName)
    {
      // Lists the enum names on every call, using the same case-insensitive comparison as
      // ExpandedEnvironmentSpecialFolderPath so the two agree on which names count as special
      // folders.
      return Enum
        .GetValues(typeof(Environment.SpecialFolder))
        .Cast<Environment.SpecialFolder>()
        .Any(envSpecialFolders => folderName.Equals(envSpecialFolders.ToString(), StringComparison.CurrentCultureIgnoreCase));
    }
  }
}

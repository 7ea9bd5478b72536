/*
 * Expands ${name} placeholders in a browser policy user-data path into real folder paths. It first
 * builds a map of machine-wide values. It then adds user-specific folders for either the current
 * user or public, all-users locations, the latter taken from BrowserHelper. Each placeholder is
 * replaced in turn, ignoring case; any placeholder not in the map is left in the output unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using static System.Environment;

namespace RaltaRix.Adapters.Web.Universal.Common;

/// <summary>
/// Helper class to expand known variables in the ManagedPolicy configuration
/// path, based on the chrome enterprise app.managed policy
/// https://cloud.google.com/docs/chrome-enterprise/policies/?policy=UserDataDir
/// </summary>

public static class ChromiumPolicyPathParser
{
  /// <summary>
  /// Public, unlike the other placeholder names. No entry is added for it in the all-users branch,
  /// so ${user_name} stays in the output when expandForCurrentUser is false.
  /// </summary>
  public static string UserNameVar { get { return "${user_name}"; } }
  private static string DocumentsVar { get { return "${documents}"; } }
  private static string LocalAppDataVar { get { return "${local_app_data}"; } }
  private static string ProfileVar { get { return "${profile}"; } }
  private static string RoamingAppDataVar { get { return "${roaming_app_data}"; } }

  /// <summary>
  /// Expand known variables of the form ${some_dir} in the given path
  /// to their full paths based on the user context.
  /// </summary>
  /// <param name="inputPath">The path to expand.</param>
  /// <param name="expandForCurrentUser">True if the expansion should use
  ///   paths for the current user (e.g. for individual user installs);
  ///   false if the paths should be for all users (e.g. for public machine installs).</param>
  public static string ExpandVariables(string inputPath, bool expandForCurrentUser = false)
  {
    // Prepare the replacement list: the variables that are the same for all users
    string resultPath = inputPath;
    Dictionary<string, string> variables = new Dictionary<string, string>
        {
            // All users
            { "${machine_name}", System.Environment.MachineName },
            { "${global_app_data}", GetFolderPath(SpecialFolder.CommonApplicationData) },
            { "${program_files}", GetFolderPath(SpecialFolder.ProgramFiles) },
            { "${windows}", GetFolderPath(SpecialFolder.Windows) },
        };

    // Set variables used for public/all users based on whether the intended runtime
    // user is the same as the machine process user.
    if (expandForCurrentUser)
    {
      // UserName comes from System.Environment through the static import.
      variables.Add(UserNameVar, UserName);
      variables.Add(DocumentsVar, GetFolderPath(SpecialFolder.MyDocuments));
      variables.Add(LocalAppDataVar, GetFolderPath(SpecialFolder.LocalApplicationData));
      variables.Add(ProfileVar, GetFolderPath(SpecialFolder.UserProfile));
      variables.Add(RoamingAppDataVar, GetFolderPath(SpecialFolder.ApplicationData));
    }
    else
    {
      variables.Add(DocumentsVar, GetFolderPath(SpecialFolder.CommonDocuments));
      variables.Add(LocalAppDataVar, BrowserHelper.GetLocalOrPublicPath(SpecialFolder.LocalApplicationData));
      variables.Add(ProfileVar, BrowserHelper.GetLocalOrPublicPath(SpecialFolder.UserProfile));
      variables.Add(RoamingAppDataVar, BrowserHelper.GetLocalOrPublicPath(SpecialFolder.ApplicationData));
    }

    // Replace (case-insensitive) known variable in the inputPath with
    // its actual value/path.
    foreach (KeyValuePair<string, string> variable in variables)
    {
      // Regex.Escape makes the $, { and } in each key literal, and IgnoreCase lets
      // "${LOCAL_APP_DATA}" match too. Each replacement runs on the previous result. For example,
      // with current-user expansion "${local_app_data}\Data" becomes the current user's local
      // application data folder followed by "\Data".
      resultPath = Regex.Replace(
          resultPath, Regex.Escape(variable.Key),
          variable.Value,
          RegexOptions.IgnoreCase);
    }
    return resultPath;
  }
}

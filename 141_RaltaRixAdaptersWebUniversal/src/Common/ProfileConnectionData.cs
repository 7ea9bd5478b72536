/*
 * Holds one multi-profile browser connection: the window handle that identifies it, the browser
 * process id, the profile folder name, and where the user data directory came from and resolved
 * to. The constructor sets everything except BrowserType. ToString gives a one-line summary keyed
 * by browser type and handle.
 */
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using System;

namespace RaltaRix.Adapters.Web.Universal.Common;

public class ProfileConnectionData
{
  public ProfileConnectionData(
    /// <summary>
    /// Window handle used to identify the multiprofile connection. This handle is the
    /// only value provided by the runtime.
    /// </summary>
    IntPtr hwnd,

    /// <summary>
    /// Returns the Process Id of the browser that was started and provided this connection data.
    /// </summary>
    int browserProcessId,

    /// <summary>
    /// The name of the profile folder which is selected for the connection.
    /// </summary>
    string profileName,

    /// <summary>
    /// Indicates whether the user's data directory has been specified by the user, or whether
    /// the standard user data path location is being used.
    /// </summary>
    UserDataLocationInfo userDataLocationInfo,

    /// <summary>
    /// This is the actual path resolved based on user preferences, or default standard path, if
    /// if the links to the Local State file were missing or incomplete.
    /// </summary>
    string actualUserDataPath)
  {
    this.Hwnd = hwnd;
    this.BrowserProcessId = browserProcessId;
    this.ProfileName = profileName;
    this.UserDataLocationInfo = userDataLocationInfo;
    this.ActualUserDataPath = actualUserDataPath;
  }

  public IntPtr Hwnd { get; set; }

  public Int32 BrowserProcessId { get; set; }

  public String ProfileName { get; set; }

  public UserDataLocationInfo UserDataLocationInfo { get; set; }

  public String ActualUserDataPath { get; set; }

  /// <summary>
  /// Not set by the constructor. It stays at the enum's default value until assigned, and that
  /// value appears in ToString.
  /// </summary>
  public BrowserType BrowserType { get; set; }

  public string GetUserDataDirectory()
  {
    // Returns the resolved path without a trailing slash, using the same helper as
    // MultiProfileHelper.GetUserDataDirectory.
    return BrowserHelper.RemoveTrailingSlash(this.ActualUserDataPath);
  }

  public override string ToString()
  {
    // Example output: [<type>_1A2B] Pid=4242, Profile="Default", "<path>" (<location info>), with
    // the handle in uppercase hex.
    return $"[{this.BrowserType}_{this.Hwnd.ToInt64():X}] Pid={this.BrowserProcessId}, Profile=\"{this.ProfileName}\", " +
      $"\"{this.ActualUserDataPath}\" ({this.UserDataLocationInfo})";
  }
}

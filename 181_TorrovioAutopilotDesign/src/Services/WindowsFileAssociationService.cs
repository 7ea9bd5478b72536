/*
 * Looks up the executable that Windows associates with a file extension for the "open" verb,
 * through the shell's AssocQueryString. It returns an empty string when the extension is blank or
 * when the lookup gives no path.
 */
using RaltaRix.Interop.External.Windows;
using Torrovio.RaltaRix;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Torrovio.Autopilot.Design.Services
{
  [ExcludeFromCodeCoverage]
  [Service(typeof(IWindowsFileAssociationService))]
  public class WindowsFileAssociationService : IWindowsFileAssociationService
  {
    /// <summary>
    /// The caller passes the extension itself, for example ".txt". Blank input returns early
    /// without calling into the shell.
    /// </summary>
    public string GetAssociatedExecutable(string extension)
    {
      if (string.IsNullOrWhiteSpace(extension))
        return string.Empty;

      // Use AssocQueryString to get the executable associated with the extension
      int pcchOut = 1024;
      var sb = new StringBuilder(pcchOut);

      SHLWAPI.AssocQueryString(
        ASSOCF.NONE,
        ASSOCSTR.EXECUTABLE,
        extension,
        "open",
        sb,
        ref pcchOut
      );

      // pcchOut starts as the buffer capacity and is passed by ref, so the call can change it; a
      // value of zero or less is treated as no association.
      if (pcchOut <= 0)
        return string.Empty;

      var result = sb.ToString();

      return string.IsNullOrWhiteSpace(result) ? string.Empty : result;
    }
  }
}

/*
 * Carries the file that changed when a design component is modified, as event data. The
 * constructor rejects null, so handlers can read ModifiedFile without a null check.
 */
using System;
using Torrovio.Core.Shared;

namespace Torrovio.Core.ComponentServices
{
  /// <summary>
  /// Provides data for changes in the design component.
  /// </summary>
  public class DesignComponentModifiedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignComponentModifiedEventArgs"/> class.
    /// </summary>
    /// <param name="modifiedFile">The modified file.</param>
    /// <exception cref="ArgumentNullException">modifiedFile</exception>
    public DesignComponentModifiedEventArgs(FileInformation modifiedFile)
    {
      if (modifiedFile == null)
      {
        throw new ArgumentNullException(nameof(modifiedFile));
      }

      // The setter is private, so the file cannot change after the event data is built.
      ModifiedFile = modifiedFile;
    }

    /// <summary>
    /// Gets the modified file.
    /// </summary>
    /// <value>
    /// The modified file.
    /// </value>
    public FileInformation ModifiedFile { get; private set; }
  }
}

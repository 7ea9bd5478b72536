/*
 * Carries the name of a file as event data: the constructor stores it once in the read-only
 * FileName field for event handlers to read.
 */
using System;

namespace RaltaRix.ComponentModel
{
    /// <summary>
    /// EventArgs containing the name of the file being interacted with
    /// </summary>
    public class FileNameEventArgs : EventArgs
    {
        /// <summary>
        /// File being checked
        /// </summary>
        public readonly string FileName;

        /// <summary>
        /// Constructor stores the FileName
        /// </summary>
        /// <param name="fileName"></param>
        public FileNameEventArgs(string fileName)
        {
            // The name is stored exactly as passed, and null or empty values are not rejected.
            this.FileName = fileName;
        }
    }
}

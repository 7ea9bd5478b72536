/*
 * Single-method contract that returns a sequence of xray file path strings and takes no arguments.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Defines a contract for the use of the <see cref="XrayFileService"/> instance
    /// </summary>
    public interface IXrayFileService
    {
        IEnumerable<String> GetXrayFilePaths();
    }
}

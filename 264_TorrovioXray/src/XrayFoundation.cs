/*
 * Declares Xray's value-change interface, plus the enums for data file kinds and for the outcome
 * of a file search.
 */
using System;
using System.IO.Compression;
using Torrovio.Xray.MessageService;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using Torrovio.Xray.Deployment;
using Torrovio.Remoting;

namespace Torrovio.Xray
{
    public interface IntrinsicSerializable
    {
        bool Changed { get; set; }
        object GetValue();
    }

    /// <summary>
    /// Values are distinct powers of two, so they can be combined bitwise; for example, TAD | Db is
    /// 6.
    /// </summary>
    [Serializable]
    public enum XrayDataType
    {
        Config = 1,
        TAD = 2,
        Db = 4,
        Master = 8,
        Placeholder = 16,
        /// <summary>No file: the extension is told that there is no default value.</summary>
        DefaultValue = 32
    }

    public enum XrayFileSearchResult { FilesNotFoundOrCreated, FilesCreated, FilesFound, FileCreationDelayed }
}

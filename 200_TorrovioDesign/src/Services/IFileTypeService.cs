/*
 * Declares classifying a file or a directory by path, each also returning a name and display name,
 * plus listing the qualified file types.
 */
using System.Collections.Generic;
using Torrovio.Core;

namespace Torrovio.Design.Services;

public interface IFileTypeService
{
    IEnumerable<KnownFileType> GetQualifiedFileTypes();
    FileTypeClassification GetFileClassification(string path, out string name, out string displayName);
    FileTypeClassification GetDirectoryClassification(string path, out string name, out string displayName);
}

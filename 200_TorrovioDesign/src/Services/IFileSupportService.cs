/*
 * Declares file-type lookups. A uri or a designer id maps to a KnownFileType, Try methods fetch
 * designer info and view attributes, and file types are classified as container or XML designer
 * types.
 */
using System.Collections.Generic;
using Torrovio.Core;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface IFileSupportService
{
    /// <summary>
    /// The Try methods report through their bool whether a match was found and fill the out value.
    /// </summary>
    bool TryGetDesignerInfo(string uri, out FileDesignerInfo designerInfo);
    bool TryGetDesignerViewAttribute(string uri, out DesignerViewAttribute attribute);
    bool TryGetDesignerViewAttribute(KnownFileType fileType, out DesignerViewAttribute attribute);
    KnownFileType GetFileType(string uri);
    /// <summary>
    /// The uint designerId is a second key, separate from the uri.
    /// </summary>
    KnownFileType GetFileType(uint designerId);
    IEnumerable<KnownFileType> GetXmlDesignerFileTypes();
    bool IsContainerFileType(KnownFileType fileType);
    bool IsXmlDesignerFileType(KnownFileType fileType);
    bool IsXmlDesignerFile(string uri);
    string GetFileTypeExtension(KnownFileType fileType);
}

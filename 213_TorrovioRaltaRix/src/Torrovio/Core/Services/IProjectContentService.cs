/*
 * Project content access keyed by relative path or by design component id. The Try methods return
 * a bool and hand out the data, as bytes or as text, through an out parameter, while
 * GetContentById returns the text directly. Other members map between ids and paths and list ids
 * and files.
 */
using System.Collections.Generic;

namespace Torrovio.Core.Services
{
    public interface IProjectContentService
    {
        bool TryGetContent(string relativePath, out byte[] data);
        bool TryGetContent(string relativePath, out string content);
        bool TryGetContentById(string designCompId, out string content);
        string GetContentById(string designCompId);
        bool TryGetAllRelativeFilePaths(out string fileList);
        bool TryGetFilePaths(out IEnumerable<string> files);
        bool TryGetPathById(string designCompId, out string filePath);
        bool TryGetIdByPath(string filePath, out string designCompId);
        bool IsDesignComponent(string fileId);
        bool IsDesignComponent(string fileId, bool throwOnError);
        IEnumerable<string> GetIdsInDirectory(string directory, bool includeSubdirectories);
        IEnumerable<string> GetFileIds(bool onlyDesignComps);
        bool Contains(string id);
    }
}

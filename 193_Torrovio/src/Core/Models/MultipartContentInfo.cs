/*
 * Names one part of multipart content and its file name. The abstract base is extended by a file
 * variant that adds a file path. All values are set in the constructors and are read-only
 * afterwards.
 */
namespace Torrovio.Core.Models
{
    public abstract class MultipartContentInfo
    {
        protected MultipartContentInfo(string multipartName, string fileName)
        {
            MultipartName = multipartName;
            FileName = fileName;
        }

        public string MultipartName { get; }

        public string FileName { get; }
    }

    public class MultipartContentInfoFile : MultipartContentInfo
    {
        public MultipartContentInfoFile(string multipartName, string fileName, string filePath) : base(multipartName, fileName)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}

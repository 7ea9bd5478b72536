/*
 * Reads and writes gzip-compressed text files for the content bridges. Each opens the file with
 * SyncFileStream and runs GZipStream over its FileStream. Text is written as UTF-8 and read back
 * with StreamReader's default UTF-8 decoding.
 */
using System.IO;
using System.IO.Compression;
using RaltaRix.Diagnostics;

namespace Torrovio.Xray.Service
{
  public static class ProjectXrayContentBridgeServiceUtil
  {
    public static string DecompressFromStream(
      string compressedFileName )
    {
      SyncFileStream fileStream = null;
      GZipStream decompressionStream = null;
      
      // Opens read-only with FileShare.Read, so others can read the file while it is open but
      // cannot write to it.
      using( fileStream = new SyncFileStream( compressedFileName, FileMode.Open, FileAccess.Read, FileShare.Read ) )
      {
        using( decompressionStream = new GZipStream( fileStream.FileStream, CompressionMode.Decompress )
          )
        {
          using( StreamReader reader = new StreamReader( decompressionStream ) )
          {
            return reader.ReadToEnd();
          }
        }
      }
    }

    public static string DecompressFromStream( Stream stream )
    {
      // Disposing the GZipStream also disposes the passed stream, so the caller's stream is closed
      // on return.
      using( var decompressionStream = new GZipStream( stream, CompressionMode.Decompress ) )
      {
        using( var reader = new StreamReader( decompressionStream ) )
        {
          return reader.ReadToEnd();
        }
      }
    }

    public static void CompressFileStream(
      string compressedFile, string content )
    {
      // Encoding.UTF8.GetBytes throws ArgumentNullException for null content.
      byte[] contentBytes = System.Text.Encoding.UTF8.GetBytes( content );

      // FileMode.Create truncates an existing file before the compressed bytes are written.
      using( var contentStream = new SyncFileStream( compressedFile, FileMode.Create ) )
      {
        using( var compressionStream = new GZipStream( contentStream.FileStream, CompressionMode.Compress, false )
        )
        {
          compressionStream.Write( contentBytes, 0, contentBytes.Length );
        }
      }
    }
  }
}

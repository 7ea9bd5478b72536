/*
 * Implements the same bridge contract directly on full file-system paths. Names are used as given,
 * with no "_xray_" prefix or xray-file checks, and imports resolve against the application path.
 * Reads, writes and TAD reads pass the path through SecurityUtils.GetSecureFileName, and when that
 * yields nothing they quietly return an empty string or skip the write. Copy, delete, folder and
 * listing members use the path unchanged. Compressed content goes through
 * ProjectXrayContentBridgeServiceUtil, as in the design-time bridge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.Utils;

namespace Torrovio.Xray.Service
{
  public class DirectFileContentBridgeService : IProjectXrayContentBridgeService
  {
    private readonly string mImportPath;

    public DirectFileContentBridgeService()
    {
      // TAD imports are looked up beside the application first.
      mImportPath = EnvironmentProperties.ApplicationPath;
    }

    #region IProjectXrayContentBridgeService Members

    /// <summary>
    /// Reads the file content
    /// </summary>
    /// <param name="path">full path</param>
    /// <returns>content</returns>
    public string GetContent( string path )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        throw new ArgumentNullException( "path" );
      }

      var secureFile = SecurityUtils.GetSecureFileName( path, true );
      if( !string.IsNullOrEmpty( secureFile ) )
      {
        return File.ReadAllText( secureFile );
      }

      return string.Empty;
    }


    // sets the content
    public void SetContent( string path, string content )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        throw new ArgumentNullException( "path" );
      }

      var secureFile = SecurityUtils.GetSecureFileName( path, true );
      if( !string.IsNullOrEmpty( secureFile ) )
      {
        // An empty secure name means nothing is written and no error is raised.
        File.WriteAllText( secureFile, content );
      }
    }


    // Copies content from one source to another
    public void CopyContent( string source, string dest,
      bool overwrite = true )
    {
      if( string.IsNullOrEmpty( source ) )
      {
        throw new ArgumentNullException( "source" );
      }

      if( string.IsNullOrEmpty( dest ) )
      {
        throw new ArgumentNullException( "dest" );
      }

      // The paths go to File.Copy unchanged; overwrite defaults to true.
      File.Copy( source, dest, overwrite );
    }

    // Deletes file
    public void DeleteContent( string path )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        throw new ArgumentNullException( "path" );
      }
      File.Delete( path );
    }

    // Check if file exists
    public bool RelativeFileExists( string path )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        throw new ArgumentNullException( "path" );
      }

      var secureFile = SecurityUtils.GetSecureFileName( path, true );
      // Requires a non-empty secure name, but tests File.Exists on the path as given.
      return ( !string.IsNullOrEmpty( secureFile ) ) &&
             File.Exists( path );
    }

    // Check if path exsits
    public bool RelativePathExists( string path )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        throw new ArgumentNullException( "path" );
      }

      return Directory.Exists( path );
    }

    // Create relative path
    public void CreateRelativePath( string path )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        throw new ArgumentNullException( "path" );
      }

      Directory.CreateDirectory( path );
    }

    // Get file names in directory
    public IList<string> GetContentFileNames( string path )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        throw new ArgumentNullException( "path" );
      }

      // Returns full paths, where the design-time bridge returns project-relative ones.
      return Directory.GetFiles( path );
    }


    // Resolves import TAD file path
    public string GetImportTADFileName( string originalTadFileName,
      string importTadFileName )
    {
      if( string.IsNullOrEmpty( importTadFileName ) )
      {
        throw new ArgumentNullException( "importTadFileName" );
      }

      // There is no "xrayTad" ending check here; the application directory is tried first.
      var fullPath = GetFullImportPath( importTadFileName );
      if( File.Exists( fullPath ) )
      {
        return fullPath;
      }

      // Path.GetDirectoryName returns null for a null name, so a missing original file name just
      // skips the fallback.
      var backupPath = Path.GetDirectoryName( originalTadFileName );
      if( !string.IsNullOrEmpty( backupPath ) )
      {
        fullPath = GetFullImportBackupPath( backupPath, importTadFileName );
        if( File.Exists( fullPath ) )
        {
          return fullPath;
        }
      }

      return null;
    }

    public string GetTADContent( string tadFileName )
    {
      if( string.IsNullOrEmpty( tadFileName ) )
      {
        throw new ArgumentNullException( "tadFileName" );
      }

      // Reads directly, without the design-time bridge's ':' routing; an empty secure name gives
      // an empty string.
      var secureFile = SecurityUtils.GetSecureFileName( tadFileName, true );
      if( !string.IsNullOrEmpty( secureFile ) )
      {
        return File.ReadAllText( secureFile );
      }

      return string.Empty;
    }

    public string GetCompressedContent( string filePath )
    {
      if( string.IsNullOrEmpty( filePath ) )
      {
        throw new ArgumentNullException( "filePath" );
      }

      // A missing file gives an empty string, which FileDataLoader maps to default(T).
      if( RelativeFileExists( filePath ) )
      {
        return ProjectXrayContentBridgeServiceUtil.DecompressFromStream( filePath );
      }

      return string.Empty;
    }

    public void SetCompressedContent( string filePath, string content )
    {
      if( string.IsNullOrEmpty( filePath ) )
      {
        throw new ArgumentNullException( "filePath" );
      }

      // There is no existence or secure-name step; the file is created or overwritten.
      ProjectXrayContentBridgeServiceUtil.CompressFileStream( filePath, content );
    }
    #endregion

    private string GetFullImportPath( string tadFileName )
    {
      // Plain Path.Combine, without the secure-name step that the design-time bridge applies.
      return Path.Combine( mImportPath, tadFileName );
    }

    private string GetFullImportBackupPath( string backupPath, string tadFileName )
    {
      return Path.Combine( backupPath, tadFileName );
    }
  }
}

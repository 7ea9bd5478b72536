/*
 * Maps xray-relative names onto files under a project directory and looks up TAD imports in a
 * separate import directory. Every content member first checks the name for emptiness, then with
 * IsXrayRelativePath, then with XrayFileHelper.IsXrayFile for file members, and throws
 * ArgumentNullException or ArgumentException before touching the disk. Only then does GetFullPath
 * combine the name with the project path and pass it through SecurityUtils.GetSecureFileName.
 * Plain and gzip-compressed reads and writes share these checks, and the compressed ones delegate
 * to ProjectXrayContentBridgeServiceUtil.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.Utils;

namespace Torrovio.Xray.Service
{
  /// <summary> Content bridge service to read/write xray files from design studio. </summary>
  public class DesignFileContentBridgeService : IProjectXrayContentBridgeService
  {
    private readonly string mProjectPath;
    private readonly string mImportPath;

    public DesignFileContentBridgeService( string projectPath, string importPath )
    {
      // Both directories must exist when the service is built; the checks run in order, so an
      // empty projectPath is reported before any problem with the import path.
      if( string.IsNullOrEmpty( projectPath ) )
      {
        throw new ArgumentNullException( "projectPath" );
      }

      if( !Directory.Exists( projectPath ) )
      {
        throw new InvalidOperationException( "Project path does not exist" );
      }

      if( string.IsNullOrEmpty( importPath ) )
      {
        throw new ArgumentNullException( "importPath" );
      }

      if( !Directory.Exists( importPath ) )
      {
        throw new InvalidOperationException( "Import path does not exist" );
      }

      // The project path goes through PathEx.AddPathSlash; the import path is stored as given.
      mProjectPath = PathEx.AddPathSlash( projectPath );
      mImportPath = importPath;
    }

    #region IProjectXrayContentBridgeService Members
    public string GetContent( string relativePath )
    {
      // The same three checks open each file member: emptiness raises ArgumentNullException, while
      // the relative-path and xray-file checks raise ArgumentException.
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray file.", "relativePath" );
      }

      var fullPath = GetFullPath( relativePath );
      // File.ReadAllText throws FileNotFoundException for an absent file, whereas
      // GetCompressedContent returns an empty string in that case.
      return File.ReadAllText( fullPath );
    }

    public void SetContent( string relativePath, string content )
    {
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray file.", "relativePath" );
      }

      var fullPath = GetFullPath( relativePath );
      // Creates or overwrites the file; FileDataLoader.CreateArtifact passes null content here.
      File.WriteAllText( fullPath, content );
    }

    public void CopyContent( string relativePathSource, string relativePathDest,
      bool overwrite = true )
    {
      // Source and destination are each checked in full, source first, before either path is
      // resolved.
      if( string.IsNullOrEmpty( relativePathSource ) )
      {
        throw new ArgumentNullException( "relativePathSource" );
      }

      if( !IsXrayRelativePath( relativePathSource ) )
      {
        throw new ArgumentException( "'" + relativePathSource + "' is not an xray relative path path.",
          "relativePathSource" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePathSource ) )
      {
        throw new ArgumentException( "'" + relativePathSource + "' is not an xray file.", "relativePathSource" );
      }

      if( string.IsNullOrEmpty( relativePathDest ) )
      {
        throw new ArgumentNullException( "relativePathDest" );
      }

      if( !IsXrayRelativePath( relativePathDest ) )
      {
        throw new ArgumentException( "'" + relativePathDest + "' is not an xray relative path path.",
          "relativePathDest" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePathDest ) )
      {
        throw new ArgumentException( "'" + relativePathDest + "' is not an xray file.", "relativePathDest" );
      }

      var fullPathSource = GetFullPath( relativePathSource );
      var fullPathDest = GetFullPath( relativePathDest );
      // overwrite defaults to true, so an existing destination is replaced unless false is passed.
      File.Copy( fullPathSource, fullPathDest, overwrite );
    }

    public void DeleteContent( string relativePath )
    {
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray file.", "relativePath" );
      }

      var fullPath = GetFullPath( relativePath );
      // File.Delete treats a missing file in an existing folder as no error.
      File.Delete( fullPath );
    }

    public bool RelativeFileExists( string relativePath )
    {
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray file.", "relativePath" );
      }

      var fullPath = GetFullPath( relativePath );
      // Argument problems throw instead of returning false; only a valid xray file name with no
      // file behind it returns false.
      return File.Exists( fullPath );
    }

    public bool RelativePathExists( string relativePath )
    {
      // Folder members skip XrayFileHelper.IsXrayFile, since the name is a directory, but the name
      // must still pass IsXrayRelativePath.
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      var fullPath = GetFullPath( relativePath );
      return Directory.Exists( fullPath );
    }

    public void CreateRelativePath( string relativePath )
    {
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      var fullPath = GetFullPath( relativePath );
      // CreateDirectory also creates missing parent folders and does nothing if the folder already
      // exists.
      Directory.CreateDirectory( fullPath );
    }

    public IList<string> GetContentFileNames( string relativePath )
    {
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      var currentPath = GetFullPath( relativePath );
      // GetFiles lists only this folder, not subfolders, and returns full paths; the loop below
      // turns them back into project-relative names.
      var fileNames = Directory.GetFiles( currentPath );

      // mProjectPath ends with a separator, so GetDirectoryName returns the project folder itself
      // (C:\proj\ gives C:\proj), and Escape makes its backslashes and dots match literally.
      var projectPathString = Regex.Escape( Path.GetDirectoryName( mProjectPath ) );
      // Matches the project folder plus any following backslashes, ignoring case, so
      // C:\proj\_xray_\a.json becomes _xray_\a.json.
      var removeRoot = new Regex( projectPathString + @"[\\]*", RegexOptions.Compiled | RegexOptions.IgnoreCase );

      for( var i = 0; i < fileNames.Length; i++ )
      {
        fileNames[i] = removeRoot.Replace( fileNames[i], string.Empty );
      }

      return fileNames;
    }


    public string GetImportTADFileName( string originalTadFileName, string importTadFileName )
    {
      // Unlike the project members, the import name need not start with "_xray_"; only its
      // "xrayTad" ending is checked, ignoring case.
      if( string.IsNullOrEmpty( importTadFileName ) )
      {
        throw new ArgumentNullException( "importTadFileName" );
      }

      if( !importTadFileName.EndsWith( "xrayTad", System.StringComparison.OrdinalIgnoreCase ) )
      {
        throw new ArgumentException( "'" + importTadFileName + "' is not an xray TAD file.", "importTadFileName" );
      }

      // The import directory is tried first; the folder of the original TAD file serves only as a
      // fallback.
      var fullPath = GetFullImportPath( importTadFileName );
      if( File.Exists( fullPath ) )
      {
        return fullPath;
      }

      // A null or empty originalTadFileName, or one with no folder part, skips the fallback.
      if( !string.IsNullOrEmpty( originalTadFileName ) )
      {
        var backupPath = Path.GetDirectoryName( originalTadFileName );
        if( !string.IsNullOrEmpty( backupPath ) )
        {
          fullPath = GetFullImportBackupPath( backupPath, importTadFileName );
          if( File.Exists( fullPath ) )
          {
            return fullPath;
          }
        }
      }

        // Null, not an exception, signals that neither location holds the file, so callers must
        // check the result.
        return null;
    }


    public string GetTADContent( string tadFileName )
    {
      if( string.IsNullOrEmpty( tadFileName ) )
      {
        throw new ArgumentNullException( "tadFileName" );
      }

      if( !tadFileName.EndsWith( "xrayTad", System.StringComparison.OrdinalIgnoreCase ) )
      {
        throw new ArgumentException( "'" + tadFileName + "' is not an xray TAD file.", "tadFileName" );
      }

      // A name without ':' is taken as project-relative and goes through GetContent with all its
      // checks. A drive-qualified path, such as GetImportTADFileName returns when the import
      // directory is on a drive, is read directly.
      if( !tadFileName.Contains( ":" ) )
      {
        return GetContent( tadFileName );
      }

      string fullPath = SecurityUtils.GetSecureFileName( tadFileName, true );
      // An empty secure name yields an empty string rather than an exception.
      if( !string.IsNullOrEmpty( fullPath ) )
      {
        return File.ReadAllText( fullPath );
      }

      return string.Empty;
    }

    public string GetCompressedContent( string relativePath )
    {
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray file.", "relativePath" );
      }

      var currentPath = GetFullPath( relativePath );
      // RelativeFileExists repeats the argument checks. A missing file gives an empty string,
      // which FileDataLoader turns into default(T).
      if( RelativeFileExists( relativePath ) )
      {
        return ProjectXrayContentBridgeServiceUtil.DecompressFromStream( currentPath );
      }

      return string.Empty;
    }

    public void SetCompressedContent( string relativePath, string content )
    {
      if( string.IsNullOrEmpty( relativePath ) )
      {
        throw new ArgumentNullException( "relativePath" );
      }

      if( !IsXrayRelativePath( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray relative path path.", "relativePath" );
      }

      if( !XrayFileHelper.IsXrayFile( relativePath ) )
      {
        throw new ArgumentException( "'" + relativePath + "' is not an xray file.", "relativePath" );
      }

      var currentPath = GetFullPath( relativePath );
      // Replaces any existing file with the gzip-compressed UTF-8 content.
      ProjectXrayContentBridgeServiceUtil.CompressFileStream( currentPath, content );
    }
    #endregion

    /// <summary>
    /// Accepts only names that are not rooted, start with "_xray_" (case-sensitive) and contain no
    /// ".." anywhere. So "_xray_/runs/a.json" passes, while "/_xray_/a", "_xray_/../a" and even
    /// "_xray_/a..b" fail.
    /// </summary>
    private static bool IsXrayRelativePath( string path )
    {
      if( string.IsNullOrEmpty( path ) )
      {
        return false;
      }

      if( Path.IsPathRooted( path ) )
      {
        return false;
      }

      if( !path.StartsWith( "_xray_" ) )
      {
        return false;
      }

      if( path.IndexOf( ".." ) != -1 )
      {
        return false;
      }

      return true;
    }

    private string GetFullPath( string relativePath )
    {
      // All project file access goes through here: the relative name is appended to the project
      // path and passed to SecurityUtils.GetSecureFileName with true.
      return SecurityUtils.GetSecureFileName( Path.Combine( mProjectPath, relativePath ), true );
    }

    private string GetFullImportPath( string tadFileName )
    {
      // Same treatment against the import directory.
      return SecurityUtils.GetSecureFileName( Path.Combine( mImportPath, tadFileName ), true );
    }

    private string GetFullImportBackupPath( string backupPath, string tadFileName )
    {
      // Fallback location: the original TAD file's folder, resolved the same way.
      return SecurityUtils.GetSecureFileName( Path.Combine( backupPath, tadFileName ), true );
    }
  }
}

/*
 * Path helpers that accept either local paths or http URLs, choosing between System.IO.Path and
 * plain string handling by whether the text starts with "http" in any casing. URL pieces come from
 * the nested URIParser, which splits a string with one regular expression into scheme, authority,
 * path, query and fragment groups. Other methods compute relative paths, shorten a path to fit a
 * control, search standard folders for a file, copy directory trees and trim separators. No method
 * keeps state between calls; each works only on its arguments and the file system.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.Win32;

using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Utils;

namespace RaltaRix
{
	public class PathEx
	{
		#region Class Variables
		private const string HTTP = "http";
		private const string HTTP_SCHEMA_SEP = "://";
		private const string PATH_SUBST = "..";
		private const string NTFS = "NTFS";
		private const int MAX_PATH = 260;
		private const string FILEURL_PREFIX = @"file:\";
		#endregion Class Variables

		#region Constructor
		/// <summary>
		/// Drops any directory part and inserts a bitness tag before the extension:
		/// "C:\lib\Foo.dll" with is64Bit true gives "Foo.x64.dll", and "Foo" with false gives
		/// "Foo.x32".
		/// </summary>
		public static string FixAssemblyName(string assemblyName, bool is64Bit)
		{
			string ext = Path.GetExtension(assemblyName);
			string fn = Path.GetFileNameWithoutExtension(assemblyName);

			if(is64Bit)
				fn += ".x64";
			else
				fn += ".x32";

			if(ext != null && ext.Trim() != string.Empty)
				fn += ext;
			
			return fn;
		}

		private PathEx()
		{
		}
		#endregion Constructor

		#region Methods
		/// gets the root path. only supports http atm
		public static string GetUrlRootDirectory(string url)
		{
			if(string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}

			URIParser urip = new URIParser(url, true);
			return urip.Scheme + urip.Authority + urip.Path;
		}

		//url minus the schema. not supporting net.tcp(port int url) just yet
		public static string GetUrlWithoutScheme(string url)
		{
			if(string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}

			URIParser urip = new URIParser(url);
			string retUrl = urip.AuthorityWithoutSlash;
			if(string.IsNullOrEmpty(retUrl)) retUrl = url;
			else retUrl += urip.FullPath + urip.Query + urip.Fragment;
			return retUrl;
		}

		//Returns true if the url contains the schema/scheme
		public static bool UrlContainsScheme(string url)
		{
			if(string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}

			// A scheme is any leading run without ':', '/', '?' or '#' that ends in a colon, so
			// "C:\dir", turned into "C:/dir", also counts as having one.
			URIParser urip = new URIParser(url);
			if(string.IsNullOrEmpty(urip.Scheme))
				return false;
			else
				return true;
		}

		public static string GetFileName(string path)
		{			
			if(path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
			{
				URIParser urip = new URIParser(path);
				return Path.GetFileName(urip.FileName);
			}
			else
			{
				return Path.GetFileName(path);
			}
		}

		public static string GetFileNameWithoutExtension(string path)
		{
			if(path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
			{
				URIParser urip = new URIParser(path);
				return Path.GetFileNameWithoutExtension(urip.FileName);
			}
			else
			{
				return Path.GetFileNameWithoutExtension(path);
			}
		}

		public static string Combine (string path1, string path2)
		{
			if(path1.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
			{
				int len = path1.Length;
				if(path1.Substring(len - 1) == "/" || path1.Substring(len - 1) == "\\")
				{
					return path1 + path2;
				}
				else
				{
					return path1 + @"/" + path2;
				}
			}
			else
			{
				return Path.Combine(path1, path2);
			}
		}

		public static string GetFullPath(string path)
		{
			// URLs are returned as given, without any normalisation.
			if(path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
			{
				return path;
			}
			else
			{
				return Path.GetFullPath(path);
			}
		}

		public static string GetExtension(string path)
		{
			if(path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
			{
				return Path.GetExtension(path.Substring(HTTP.Length));
			}
			else
			{
				return Path.GetExtension(path);
			}
		}

		public static string ChangeExtension(string path, string extension)
		{
			if(path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
			{
				return HTTP + Path.ChangeExtension(path.Substring(HTTP.Length), extension);
			}
			else
			{
				return Path.ChangeExtension(path, extension);
			}
		}

		public static bool IsUrl(string path)
		{
			// Any string starting with "http" in any casing counts, which includes https URLs.
			return path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase);
		}

        public static bool FileExists(string path)
        {
            return FileExists(path, false);
        }

        /// <summary>
        /// For URLs without mustCheckWeb the answer is always true. With it, a HEAD request is sent
        /// with backslashes turned into slashes, and any exception, including a network failure,
        /// yields false.
        /// </summary>
        public static bool FileExists(string path, bool mustCheckWeb)
        {
          if (path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
          {
            if(mustCheckWeb)
            {
                try
                {
                    using var client = new HttpClient();
                    using var request = new HttpRequestMessage(HttpMethod.Head, path.Replace("\\", "/"));
                    // Blocks the calling thread until the response arrives; only a 2xx status
                    // counts as present.
                    using var response = client.SendAsync(request).Result;

                    return response.IsSuccessStatusCode;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
          }
          else
          {
            return File.Exists(path);
          }
        }

		/// <summary>
		/// Returns the text after the last separator, or the whole string when there is none:
		/// "C:\a\b" gives "b", and a trailing separator gives an empty string.
		/// </summary>
		public static string GetLowestDirectoryName(string directory)
		{
			int idx = directory.LastIndexOf(Path.DirectorySeparatorChar);
			if(idx == -1)
				return directory;
			else 
				return directory.Substring(idx + 1, directory.Length - idx - 1);
		}

		/// <summary>
		/// A null path yields the secured form of an empty string; URLs get their scheme-and-parent
		/// form from GetUrlRootDirectory. Every result passes through
		/// SecurityUtils.GetSecureFileName.
		/// </summary>
		public static string GetDirectoryName(string path)
		{
			string dir = "";
			if (path != null)
			{
				if(path.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
				{
					dir = PathEx.GetUrlRootDirectory(path);                    
				}
				else
				{                                        
					dir = Path.GetDirectoryName(path);
				}
			}
			return SecurityUtils.GetSecureFileName(dir, true);
		}
		
		/// <summary>
		/// Creates a relative pathname from the given target path of the given base path
		/// </summary>
		/// <remarks>
		/// Disclaimer:
		/// a) The pathnames may not be valid pathnames which really exist.
		///		The function doesn't care about what is really there. 
		///		It only analyses the words between the first character and
		///		the given length indicators. So be carefull!
		/// b) The path MUST end with a backslash! The character after the last
		///		backslash WILL BE TREATED as a file or directory name!!
		///		AND: UNC paths are handles as another type of pathname! MAP a
		///			NETWORK DRIVE!!!
		/// <example>
		///  For Example:
		///  basePath: "e:\temp\"   <- Directory temp on Drive E:
		///  targetPath: "e:\document\text.txt"   <- File text.txt in directory
		///												document on Drive E:
		///  Returns: "..\document\text.txt"   <- How to change dir from temp to document?
		/// </example>
		/// </remarks>
		/// <param name="targetPath">Target Pathname to change into relative pathname</param>
		/// <param name="basePath">Pathname of the oath to which targetPath will be made
		///     relative pathname.</param>
		/// <returns> Relative Pathname</returns>
		public static string MakeRelativePath(string targetPath, string basePath)
		{
			if (!basePath.EndsWith(@"\"))
				basePath += @"\";
			// split up both pathnames into directories (performance issue)
			string [] baseFolders = basePath.Split(new char[]{'\\'});
			string [] targetFolders = targetPath.Split(new char[] {'\\'});

			// Different first segments, such as two drive letters, share no root, so the target
			// comes back unchanged.
			if(baseFolders[0].ToLower() != targetFolders[0].ToLower())
				return targetPath;

			// first how much folders at start are the same?		
			int x = 0;
			// Counts the leading segments that match without regard to case.
			while((x < targetFolders.Length) && (x < baseFolders.Length) && (baseFolders[x].ToLower() == targetFolders[x].ToLower()))
			{
				x++;
			}
			// make up how many .. are needed
			string newPath = string.Empty;
			
			// The appended backslash leaves an empty last element in baseFolders, so Length - 1
			// counts only real folders. For base "c:\a\b" and target "c:\a\c\f.txt", the splits
			// are [c:, a, b, ""] and [c:, a, c, f.txt], x is 2, one ".." is added, then "c\" and
			// "f.txt", giving "..\c\f.txt".
			for (int y = x; y < baseFolders.Length-1; y ++)
			{
				newPath += @"..\";
			}
			// build the way down from the differing point
			for(int y = x; y < targetFolders.Length-1; y++)
			{
				newPath += targetFolders[y] + @"\";                
			}
			// and build the filename
			newPath += targetFolders[targetFolders.Length-1];
			return newPath;
		}

		/// <summary>
		/// Shortens a PathName so that it fist into the given Label
		/// </summary>
		/// <remarks>
		///  Your GDI+ Graphics Instance to measure the size of the controlname
		///  for example gr from OnPaint-Event Argument pevent:
		///  Graphics gr = pevent.Graphics;
		/// </remarks>
		/// <param name="gr">GDI+ Graphics Instance</param>
		/// <param name="control">controlreference</param>
		/// <param name="filename">Given PathName</param>
		/// <returns>Minimized PathName</returns>
		public static string MinimizeFileName(Graphics gr, Control control, string fileName)
		{
			SizeF fileNameSize = gr.MeasureString(fileName, control.Font);
			Size fileMeasure = fileNameSize.ToSize();
			// Text that already fits, or that is MAX_PATH (260) characters or longer, is returned
			// unchanged.
			if((fileMeasure.Width < control.Width) || 
				(fileName.Length >= MAX_PATH))
			{
				return fileName; // Yes - than do nothing
			}

			// Filename is too big - let's clear it          
			string pathRoot = Path.GetPathRoot(fileName);
			string dirName = Path.GetDirectoryName(fileName);
			string name = Path.GetFileName(fileName);
			char separator = Path.DirectorySeparatorChar;

			// Searching Path segments 
			if(pathRoot != string.Empty)
			{
				// The root is cut from the folder part so the loop never drops the drive; it is
				// put back in front of every candidate.
				dirName = dirName.Substring(pathRoot.Length);
			}
        
			// Each pass drops the leftmost remaining folder, shows the dropped part as "..", and
			// re-measures until the text fits or no folder is left. "C:\a\b\c\f.txt" tries
			// "C:\..\b\c\f.txt", then "C:\..\c\f.txt", then "C:\..\f.txt", and the last try is
			// returned even if still too wide.
			do
			{				                               
				int separatorPos = dirName.IndexOf(separator);

				if(dirName.IndexOf(separator) != -1)
				{					
					// removing the path segment
					dirName = dirName.Substring(separatorPos + 1);
					fileName = pathRoot + PATH_SUBST + separator + dirName + separator + name;
				}
				else
				{					
					dirName = string.Empty;
					fileName = pathRoot + PATH_SUBST + separator + name;
				}

				fileNameSize = gr.MeasureString(fileName, control.Font);
				fileMeasure = fileNameSize.ToSize();				
			}
			while((fileMeasure.Width >= control.Width) && 
					(!DotNetStringUtil.IsNullOrEmpty(dirName)));

			return fileName;            
		}

		/// <summary>
		/// Displays the complete path for a file
		/// </summary>
		/// <remarks>
		/// <p>
		/// Standard search order - Current Directory -> System32 -> Windows -> Path
		/// </p>
		/// <p>
		/// Use this function rather than GetFullPath - path getting corrupted when combining Assemblies and batch scripts starts from other dir.
		/// </p></remarks>
		/// <param name="file">Relative path of the file to be registered</param>
		/// <returns>Searched absolute path</returns>
		public static string SearchPathForFile(string file)
		{
			string retStr;
        
			retStr = file;

			// An existing path, absolute or relative to the current directory, is returned exactly
			// as given.
			if (File.Exists(retStr))
				return retStr;
			
			// A relative path coming as input is made absolute here

			retStr = GetFullPath (file);
			
			// This uses the class's own FileExists, which is true for any http path, so a URL
			// input comes back here in the form GetFullPath returned.
			if (FileExists(retStr))
				return retStr;
			
			// The standard folders are searched only for a bare name with no directory part; a
			// path with folders that was not found is returned as its full form.
			if (file == Path.GetFileName (file))
			{
				// The current directory
				retStr = Path.Combine (Environment.CurrentDirectory, file);
				if (File.Exists(retStr))
					return retStr;
				
				// Local sstem32 folder
				retStr = Path.Combine (Environment.SystemDirectory, file);
				if (File.Exists (retStr))
					return retStr;

				// Check the Windows folder
				retStr = Path.Combine (Path.GetDirectoryName (Environment.SystemDirectory), file);
				if (File.Exists (retStr))
					return retStr;
				
				// Search the Path environment variable
				string pathVar = Environment.GetEnvironmentVariable ("PATH");
				// PATH entries are tried in order with surrounding spaces trimmed, and the first
				// existing match wins.
				foreach (string dir in pathVar.Split (';'))
				{
					retStr = Path.Combine (dir.Trim (), file);
					if (File.Exists (retStr))
						return retStr;
				}
				
				// We didn't find the file at all, treat it in a standard way.
				retStr = file;
			}
			// A string always comes back, found or not, so callers must check existence
			// themselves.
			return retStr;
		}

		public static void DirectoryCopy(string sourceDir, string destinationDir)
		{
			if(sourceDir == null)
			{
				throw new ArgumentNullException("sourceDir");
			}

			if(destinationDir == null)
			{
				throw new ArgumentNullException("destinationDir");
			}

			//no need to copy onto itself
			if(string.Compare(sourceDir, destinationDir, true) == 0)
			{
				return;
			}

			DirectoryInfo dir = new DirectoryInfo(sourceDir);
			// Creating the destination first means an empty source still yields an empty target
			// folder; CreateDirectory does nothing if it already exists.
			Directory.CreateDirectory(destinationDir);
			foreach(FileSystemInfo thing in dir.GetFileSystemInfos())
			{
				//build path to the destination
				string tempDestinationDirectory = Path.Combine(destinationDir, thing.Name);
				if(thing is FileInfo)
				{
					// Files already at the destination are overwritten.
					File.Copy(thing.FullName, tempDestinationDirectory, true);
				}
				else
				{
					Directory.CreateDirectory(tempDestinationDirectory);
					// Recursion repeats the copy for each subfolder, so the whole tree under
					// sourceDir is copied.
					DirectoryCopy(thing.FullName, tempDestinationDirectory);
				}
			}
		}
		#endregion Methods

		#region Other Methods

		/// <param name="fullyQualifiedPath">The fullyQualifiedPath within which the subpath has to be determined.</param>
		/// <param name="fullyQualifiedSubPath">Checks if this is the subpath of "fullyQualifiedPath"</param>
		/// <returns><c>true</c> if and only if "fullyQualifiedSubPath" is the same as or a subpath of "fullyQualifiedPath"; otherwise, <c>false</c>.</returns>
		public static bool IsSameOrSubpath (string fullyQualifiedPath, string fullyQualifiedSubPath)
		{
			// Adding the trailing backslash before the prefix test keeps a sibling with a longer
			// name from matching: "C:\app" does not claim "C:\apple\x", because the prefix becomes
			// "C:\app\".
			if (fullyQualifiedPath.Equals (fullyQualifiedSubPath,StringComparison.OrdinalIgnoreCase))
				return true;
			if (!fullyQualifiedPath.EndsWith(@"\"))	
				fullyQualifiedPath += @"\";
			return fullyQualifiedSubPath.StartsWith (fullyQualifiedPath,StringComparison.OrdinalIgnoreCase);
		}

		#region GetRelativePath
		/// <summary>
		/// To calculate the relative path of a specified directory with respect to a specified base directory.
		/// </summary>
		/// <remarks>
		/// This method does not check if the directory or base exists or not. The inputs to this method have to be fully qualified paths
		/// otherwise the method in the worst case will retrun the fileName.
		/// the relative path will always begin with the leaf node of the base path. 
		/// </remarks>
		/// <param name="basePath"></param>
		/// <param name="mainPath"></param>
		public static string GetRelativePath(string basePath, string mainPath)
		{
			if(string.IsNullOrEmpty(basePath))
			{
				throw new ArgumentNullException("basePath");
			}

			if(string.IsNullOrEmpty(mainPath))
			{
				throw new ArgumentNullException("mainPath");
			}

			DirectoryInfo baseDir = new DirectoryInfo(basePath);
			FileInfo fileInfo = new FileInfo(mainPath);
			
			DirectoryInfo currDir = fileInfo.Directory;
			string relativePath;
			// When the main path's folder is the base folder itself, the result is just that
			// folder's name.
			if(string.Compare(baseDir.FullName, currDir.FullName, true) == 0)
			{
				//both the paths are the same
				relativePath = fileInfo.Directory.Name;
			}
			else
			{
				//they are different - need to find the relative path
				//base path - c:\windows\system32, main/curr path - c:\winnt\system32
				relativePath = fileInfo.Directory.Name;
				string lastCurrDirName;
				DirectoryInfo parentDirInfo;
				// Walks up from the file's folder, putting each parent's name in front, until the
				// parent reached is the base or the root. Base "C:\a" and main "C:\a\b\c\f.txt"
				// give "c", then "b\c", then "a\b\c". If the base is never met, the walk ends at
				// the root and the result is the folder's full path.
				do
				{
					lastCurrDirName = relativePath;
					parentDirInfo = currDir.Parent == null ? currDir : new DirectoryInfo(currDir.Parent.FullName);
					relativePath = PathEx.Combine(parentDirInfo.Name, lastCurrDirName);
					currDir = parentDirInfo;
				}
				while(string.Compare(baseDir.FullName, parentDirInfo.FullName, true) != 0 && currDir.Parent != null);
			}
			return relativePath;
		}
		#endregion

		public static bool ValidatePathLength(string path)
		{
			if(string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}

			bool validLen = true;
			try
			{
				// Only PathTooLongException counts as too long; other exceptions from GetFullPath,
				// such as for an invalid path, reach the caller.
				string dir = Path.GetFullPath(path);
				if(dir == null)
					validLen = false;
			}
			catch(PathTooLongException)
			{
				validLen = false;
			}
			return validLen;
		}

		public static bool IsNTFSFile(string fileName)
		{
			if(string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}

			if(!Path.IsPathRooted(fileName))
				return false;		

			// Upper-casing lets "c:\x" match the drive entry "C:\". Drives that are not ready are
			// skipped, only a DriveFormat of exactly "NTFS" counts, and a root matching no drive
			// gives false.
			string root = Path.GetPathRoot(fileName).ToUpper();
			if(string.IsNullOrEmpty(root))
				return false;

			foreach(DriveInfo drive in DriveInfo.GetDrives())
			{
				if(drive.IsReady 
					&& drive.RootDirectory.Name == root
					&& drive.DriveFormat == NTFS)
					return true;
			}
			return false;
		}

		///<summary>This method truncates the path by the specified number of levels</summary>
		///<returns>the truncated path</returns>
		///<param name="path">the path to truncate</param>
		///<param name="levels">the number of levels to be truncated.</param>	
		public static string TruncatePath(string path, int levels)
		{
			string basePath = string.Empty;
			// Splits on backslashes and keeps all but the last levels segments, rejoined with the
			// platform separator: "C:\a\b\c" with 2 gives "C:\a". A trailing backslash counts as
			// an empty last segment, and levels at or above the segment count gives an empty
			// string.
			string[] segments = path.Split(@"\".ToCharArray());

			for(int ctr = 0; ctr < segments.Length - levels; ctr++)
			{
				if(ctr > 0)
					basePath += Path.DirectorySeparatorChar;

				basePath += segments[ctr];
			}
			return basePath;
		}

		///<summary>This method trims a path of any file url values that prefix its qualified path.</summary>
		///<returns>the stripped path</returns>
		///<param name="path">the path to remove the file Url pefix if found</param>
		public static string StripFileURL(string path)
		{
			string fPath = path;

			// Only the exact, case-sensitive prefix "file:\" with a backslash is removed; other
			// forms pass through unchanged.
			if( fPath.StartsWith(FILEURL_PREFIX) )
			{
				fPath = fPath.Remove(0, FILEURL_PREFIX.Length );
			}

			return fPath;
		}

		///<summary>This method trims path end directory with a "/" or "\".</summary>
		///<returns>the stripped path</returns>
		///<param name="path">the path to remove the ending directory separator value that may suffix its qualified path.</param>
		public static string RemovePathSlash(string path)
		{
			// Removes at most one trailing separator, and only the platform one; null and empty
			// are returned as given.
			if( !DotNetStringUtil.IsNullOrEmpty(path) && path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				path = path.Substring(0, path.Length - 1);    
			}

			return path;
		}

		///<summary>This method adds a "/" or "\" to the path end if that doesn't already exists.</summary>
		///<returns>the stripped path</returns>
		///<param name="path">the path where we want to insert the ending directory separator value that may suffix its qualified path.</param>
		public static string AddPathSlash(string path)
		{
			// Null and empty are returned as given, so an empty path never becomes a bare
			// separator.
			if( !DotNetStringUtil.IsNullOrEmpty(path) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				path = path + Path.DirectorySeparatorChar;
			}

			return path;
		}

		#endregion Other Methods

		#region Class Helpers
		/// <summary>
		/// Holds the regex match for the last parsed string; every property reads one named group
		/// from it, and a group that did not take part yields an empty string.
		/// </summary>
		private class URIParser
		{
			private Match mMatch;

			public URIParser(string url) : this(url, false)
			{
			}
			/// <summary>
			/// Last string passed to Parse, after backslash conversion and any added scheme.
			/// </summary>
			private string mUrl =string.Empty;
 
			public URIParser(string url, bool addScheme)
			{                
				// Backslashes become forward slashes first, so Windows-style input splits on the
				// same separators as URLs.
				url = url.Replace(@"\","/");
				if(addScheme && !url.StartsWith(HTTP, StringComparison.OrdinalIgnoreCase))
				{
					url = HTTP + HTTP_SCHEMA_SEP + url;
				}
				Parse(url);
                
			}

			public string Url {
				get {
					return mUrl;
				}
				set {
					mUrl = value;
					Parse(mUrl);
				}
			}

			public string Scheme
			{
				get 
				{
					if (mMatch != null)
					{
						return mMatch.Groups["s1"].Value;					
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string SchemeWithoutColon
			{
				get 
				{
					if (mMatch != null)
					{
						return mMatch.Groups["s0"].Value;					
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string Authority
			{
				get
				{
					if (mMatch != null)
					{
						return mMatch.Groups["a1"].Value;
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string AuthorityWithoutSlash
			{
				get
				{
					if (mMatch != null)
					{
						return mMatch.Groups["a0"].Value;
					}
					else
					{
						return string.Empty;
					}
				}
			}

			/// <summary>
			/// Gives the parent part of the path group; FullPath returns the whole group.
			/// </summary>
			public string Path
			{
				get
				{
					if (mMatch != null)
					{
						return ParsePath(mMatch.Groups["p0"].Value);
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string FullPath
			{
				get
				{
					if (mMatch != null)
					{
						return mMatch.Groups["p0"].Value;
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string FileName
			{
				get
				{
					if (mMatch != null)
					{
						return ParseFileName(mMatch.Groups["p0"].Value);
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string Query
			{
				get
				{
					if (mMatch != null)
					{
						return mMatch.Groups["q1"].Value;
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string QueryAlt
			{
				get
				{
					if (mMatch != null)
					{
						return mMatch.Groups["q0"].Value;
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string Fragment
			{
				get
				{
					if (mMatch != null)
					{
						return mMatch.Groups["f1"].Value;
					}
					else
					{
						return string.Empty;
					}
				}
			}

			public string FragmentAlt
			{
				get
				{
					if (mMatch != null)
					{
						return mMatch.Groups["f0"].Value;
					}
					else
					{
						return string.Empty;
					}
				}
			}

			private void Parse(string url)
			{
				mUrl = url;
				const string pattern = @"^(?<s1>(?<s0>[^:/\?#]+):)?(?<a1>//(?<a0>[^/\?#]*))?(?<p0>[^\?#]*)(?<q1>\?(?<q0>[^#]*))?(?<f1>#(?<f0>.*))?";
                Regex regex = new Regex(pattern, RegexOptions.ExplicitCapture);
				mMatch = regex.Match(url);
			}

			/// <summary>
			/// Returns the text before the last '/', or before the last '\' when there is no '/'
			/// and that backslash is past the first character. "/a/b.htm" gives "/a", and "/b.htm"
			/// gives an empty string.
			/// </summary>
			private string ParsePath(string path)
			{                
			   string outPath = path;
				if(!string.IsNullOrEmpty(path))
				{
					if(path.LastIndexOf(@"/") >= 0)
					{
						outPath = path.Substring(0, path.LastIndexOf(@"/"));
					}
					else if(path.LastIndexOf(@"\") > 0)
					{
						outPath = path.Substring(0, path.LastIndexOf(@"\"));
					}
				}
				else
				{
					outPath = string.Empty;
				}
				return outPath;
			}

			/// <summary>
			/// Returns the text after the last '/' when that slash is past the first character,
			/// otherwise after the last '\' under the same rule. A single leading slash, as in
			/// "/b.txt", leaves the input unchanged.
			/// </summary>
			private string ParseFileName(string path)
			{
				string outPath = path;
				if(!string.IsNullOrEmpty(path))
				{
				   if(path.LastIndexOf(@"/") > 0)
					{
						outPath = path.Substring(path.LastIndexOf(@"/") + 1);
					}
					else if(path.LastIndexOf(@"\") > 0)
					{
						outPath = path.Substring(path.LastIndexOf(@"\") + 1);
					}
				}
				else
				{
					outPath = string.Empty;
				}
				return outPath;
			}
		}
		#endregion Class Helpers
	}
}

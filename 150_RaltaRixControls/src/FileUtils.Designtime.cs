/*
 * Exposes file, directory and path operations as instance methods of a designer component, each a
 * thin wrapper over System.IO or Microsoft.VisualBasic.FileIO.FileSystem. Every method first
 * rejects a null or empty path argument with ArgumentNullException, before touching the disk. Most
 * methods then catch any exception from the file-system call, trace it and publish it through
 * Diagnostic, and report it as false or null instead of rethrowing. Several return the exception
 * text through an out message. The boolean methods usually re-check the disk after the call
 * instead of trusting the call alone. The listing methods, GetParentDirectory and CombinePaths
 * have no catch, so their exceptions reach the caller. The only state is the container built by
 * InitializeComponent and released in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Provides ability to interact with file system entries.
    /// </summary>
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [DefaultConnectableMember("Value", System.Reflection.MemberTypes.Property)]
    [StartingMember("Value", System.Reflection.MemberTypes.Property)]
	[ToolboxItem(true)]
	[ToolboxItemBitmap(typeof(FileUtils), "FileUtils.bmp")]
	public class FileUtils : Component
	{
        /// <summary>
        /// Internal container built by InitializeComponent in both constructors and disposed in
        /// Dispose; nothing shown here adds components to it.
        /// </summary>
        private System.ComponentModel.Container mComponents;

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
		{
            this.mComponents = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Initializes a new instance of the class for the specified container.
        /// </summary>
        /// <param name="container">IContainer object to add the new instance</param>
        public FileUtils(IContainer container)
		{
			// Adds this component to the host container before the internal container is built; a
			// null container throws NullReferenceException here before any initialization.
			container.Add(this);
			InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public FileUtils()
        {
			// Used when the component is created in code rather than by a designer host; only the
			// internal container is set up.
			InitializeComponent();
        }

        #region Public Methods

        #region Directory Methods

        /// <summary>
        /// Creates a directory.
        /// </summary>
        /// <param name="path">A <see cref="System.String"/> containing the directory path.</param>
        /// <returns>True if the directory is created successfully, otherwise false</returns>
        /// <example>
        /// <code language="RaltaRix.NET" title="FileUtils.CreateDirectory() use">
        /// Dim Result As Boolean = FileUtils1.CreateDirectory("C:\Field Data\Data\Temp")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Creates a directory at the given path.")]
        public bool CreateDirectory(string path)
        {
            // An empty string is rejected the same way as null and is reported as
            // ArgumentNullException; every public method below uses this same guard.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // An existing directory counts as failure, so true means this call made it;
            // Directory.CreateDirectory alone would succeed silently on an existing directory.
            if (Directory.Exists(path))
                return false;

            DirectoryInfo dirInfo;
            try
            {
                // Creates every missing level of the path, e.g. "C:\A\B\C" when only "C:\A" exists
                // creates both B and C.
                dirInfo = Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                // Invalid path characters, access denial and similar errors are logged, published
                // and turned into false instead of propagating.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.CreateDirectory - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // The result comes from the Exists flag of the DirectoryInfo that the create call
            // returned.
            return dirInfo.Exists;
        }

        /// <summary>
        /// Deletes a directory.
        /// </summary>
        /// <param name="path">A <see cref="System.String"/> containing the directory path.</param>
        /// <returns>True if the directory is deleted successfully, otherwise false</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.DeleteDirectory() use">
        /// public void Delete_Directory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     bool Result = FileUtils1.DeleteDirectory(@"C:\Field Data\Data\Temp");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.DeleteDirectory() use">
        /// Dim Result As Boolean = FileUtils1.DeleteDirectory("C:\Field Data\Data\Temp")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Deletes a directory at the given path and all subdirectories.")]
        public bool DeleteDirectory(string path)
        {
            // Rejects a null or empty path before any disk access.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // A directory that is already absent gives false, so deleting nothing is not counted
            // as success.
            if (!Directory.Exists(path))
                return false;

            try
            {
                // The recursive flag removes all files and subdirectories; without it, a non-empty
                // directory would throw.
                Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                // Any failure, such as a file in use partway through the tree, gives false, though
                // some contents may already be gone by then.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.DeleteDirectory - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Success is judged by the directory no longer existing after the call.
            return Directory.Exists(path) ? false : true;
        }

        /// <summary>
        /// Checks if a directory exists.
        /// </summary>
        /// <param name="path">A <see cref="System.String"/> containing the directory path.</param>
        /// <returns>True if the directory exists, otherwise false</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.DirectoryExists() use">
        /// public void DirectoryExists_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     bool Result = FileUtils1.DirectoryExists(@"C:\Field Data\Data\Temp");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.DirectoryExists() use">
        /// Dim Result As Boolean = FileUtils1.DirectoryExists("C:\Field Data\Data\Temp")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Checks if a directory exists at the given path.")]
        public bool DirectoryExists(string path)
        {
            // Rejects a null or empty path before building the DirectoryInfo.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            DirectoryInfo dirInfo;
            try
            {
                // Building the DirectoryInfo checks the path's form, so malformed paths throw here
                // and are reported as false rather than as an exception.
                dirInfo = new DirectoryInfo(path);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.DirectoryExists - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Also false when the path names a file rather than a directory.
            return dirInfo.Exists;
        }

        /// <summary>
        /// Returns the directories (including their paths) in the specified directory.
        /// </summary>
        /// <param name="path">The directory to search.</param>
        /// <returns>A <see cref="T:System.Collections.Generic.IList`1"/> object containing the names of
        /// the directories (including their paths) in the specified directory.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.GetDirectoriesInDirectory() use">
        /// public void GetDirectoriesInDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     IList&lt;string&gt;  Result = FileUtils1.GetDirectoriesInDirectory(@"C:\Field Data\Data\Temp");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetDirectoriesInDirectory() use">
        /// Dim Result As IList[[String]] = FileUtils1.GetDirectoriesInDirectory("C:\Field Data\Data\Temp")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns a list of directories in the given path.")]
        public IList<string> GetDirectoriesInDirectory(string path)
        {
            // Unlike the boolean methods, this listing has no catch, so a missing directory or an
            // access error reaches the caller as an exception.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // Lists the top level only; each entry is the subdirectory path built on the given
            // path, so a relative path yields relative entries.
            return Directory.GetDirectories(path).ToList ();
        }

        /// <summary>
        /// Returns the names of the files in the current directory.
        /// </summary>
        /// <param name="path">The directory to search.</param>
        /// <returns>A <see cref="T:System.Collections.Generic.IList`1"/> object containing names of
        /// the files in the current directory.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.GetFilesInDirectory() use">
        /// public void GetFilesInDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     IList&lt;string&gt;  Result = FileUtils1.GetFilesInDirectory(@"C:\Field Data\Temp");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetFilesInDirectory() use">
        /// Dim Result As IList[[String]] = FileUtils1.GetFilesInDirectory("C:\Field Data\Temp")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns a list of files in the given path.")]
        public IList<string> GetFilesInDirectory(string path)
        {
            // Rejects a null or empty directory path before listing.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // Top-level files only, with every file matched; no catch, so a missing directory
            // throws to the caller.
            return Directory.GetFiles(path).ToList();
        }

        /// <summary>
        /// Returns the names of the files in the current directory that match the specified search pattern.
        /// </summary>
        /// <param name="path">The directory to search.</param>
        /// <param name="searchPattern">
        /// The search pattern to use to match against the names of the files in path. This
        /// parameter can contain a combination of valid literal path and wildcard (* and ?) characters,
        /// but doesn't support regular expressions.
        /// </param>
        /// <returns>A <see cref="T:System.Collections.Generic.IList`1"/> object containing names of
        /// the files in the current directory that match the specified criteria.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.GetFilesInDirectory() use">
        /// public void GetFilesInDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     IList&lt;string&gt;  Result = FileUtils1.GetFilesInDirectory(@"C:\Field Data\Temp", "*.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetFilesInDirectory() use">
        /// Dim Result As IList[[String]] = FileUtils1.GetFilesInDirectory("C:\Field Data\Temp", "*.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns a list of files in the given path matching the given pattern.")]
        public IList<string> GetFilesInDirectory(string path, string searchPattern)
        {
            // Rejects a null or empty directory path before the pattern is checked.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // Only null is rejected for the pattern; an empty pattern is passed through to
            // Directory.GetFiles unchanged.
            if (searchPattern == null)
                throw new ArgumentNullException("searchPattern");

            // The wildcard pattern is matched against file names in the top directory; errors
            // propagate to the caller.
            return Directory.GetFiles(path, searchPattern).ToList();
        }

        /// <summary>
        /// Returns the names of the files in the specified directory that match the specified search pattern,
        /// using a value to determine whether to search subdirectories.
        /// </summary>
        /// <param name="path">The directory to search.</param>
        /// <param name="searchPattern">
        /// The search pattern to use to match against the names of the files in path. This
        /// parameter can contain a combination of valid literal path and wildcard (* and ?) characters,
        /// but doesn't support regular expressions.
        /// </param>
        /// <param name="searchOption">
        /// One of the enumeration constants that specifies whether the search operation should
        /// include only the current directory or all subdirectories.
        /// </param>
        /// <returns>A <see cref="T:System.Collections.Generic.IList`1"/> object containing names of
        /// the files in the given directory  (and its child directories if selected) that match the specified criteria.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.GetFilesInDirectory() use">
        /// public void GetFilesInDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     IList&lt;string&gt;  Result = FileUtils1.GetFilesInDirectory(@"C:\Field Data\Temp", "*.txt", SearchOption.TopDirectoryOnly);
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetFilesInDirectory() use">
        /// Dim Result As IList[[String]] = FileUtils1.GetFilesInDirectory("C:\Field Data\Temp", "*.txt", SearchOption.TopDirectoryOnly)
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns a list of files in the given directory and all its child folders matching the given pattern.")]
        public IList<string> GetFilesInDirectory(string path, string searchPattern, System.IO.SearchOption searchOption)
        {
            // Same argument rules as the two-argument overload: empty path throws, empty pattern
            // is allowed.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // Null pattern rejected; this overload takes System.IO.SearchOption, not the Visual
            // Basic SearchOption used by FindInFiles.
            if (searchPattern == null)
                throw new ArgumentNullException("searchPattern");

            // With SearchOption.AllDirectories every subdirectory is searched as well, and each
            // returned path includes its subdirectory.
            return Directory.GetFiles(path, searchPattern, searchOption).ToList();
        }

        /// <summary>
        /// Gets the parent directory of a specified subdirectory.
        /// </summary>
        /// <param name="path">The path for which to retrieve the parent directory.</param>
        /// <returns>A <see cref="System.String"/> containing the parent directory, or null if
        /// path is the root directory, including the root of a UNC server or share name .</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.GetParentFolder() use">
        /// public void GetParentFolder_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     FileUtils1.GetParentDirectory(@"C:\Field Data\Temp\CRM_U3.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetParentFolder() use">
        /// FileUtils1.GetParentDirectory("C:\Field Data\Temp\CRM_U3.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns the parent directory path of the given path.")]
        public string GetParentDirectory(string path)
        {
            // Rejects a null or empty path before the parent is computed.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // The parent is computed from the path text, so the path need not exist, e.g.
            // "C:\Field Data\Temp\CRM_U3.txt" gives "C:\Field Data\Temp"; errors are not caught.
            DirectoryInfo parent = Directory.GetParent(path);
            // A root path has no parent and comes back as null; otherwise the absolute FullName is
            // returned.
            return parent == null ? null : parent.FullName;
        }

        /// <summary>
        /// Moves a directory and its contents to a new location.
        /// </summary>
        /// <param name="sourcePath">Directory path to move</param>
        /// <param name="destinationPath">The path to move the directory to</param>
        /// <returns>True if the directory is moved successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.MoveDirectory() use">
        /// public void MoveDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     FileUtils1.MoveDirectory(@"D:\Temp\transmite_sla.log", @"C:\Temp\");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.MoveDirectory() use">
        /// FileUtils1.MoveDirectory("D:\Temp\transmite_sla.log", "C:\Temp\")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Moves the given diretory and it contents to a new location.")]
        public bool MoveDirectory(string sourcePath, string destinationPath)
        {
            // Rejects a null or empty source path before the existence checks.
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentNullException("sourcePath");

            // Rejects a null or empty destination path before the existence checks.
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentNullException("destinationPath");

            //Make sure the source directory exists and the destination does not
            if (!Directory.Exists(sourcePath))
                return false ;

            // An existing destination is refused before the move, so the source is never merged
            // into an existing folder.
            if (Directory.Exists(destinationPath))
                return false ;

            try
            {
                // Moves or renames the whole directory tree in one call; a failure here, such as a
                // missing destination parent, is caught below.
                Directory.Move(sourcePath, destinationPath);
            }
            catch (Exception ex)
            {
                // Logged, published and reported as false; the caller gets no message text from
                // this method.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.MoveDirectory - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Success needs both conditions checked on disk after the move: the source is gone and
            // the destination exists.
            bool sourceDeleted = !Directory.Exists(sourcePath);
            bool destCreated = Directory.Exists(destinationPath);

            // Both flags must hold; a source left behind gives false even though no exception was
            // thrown.
            return (sourceDeleted && destCreated);
        }

        #endregion

        #region File Methods

        /// <summary>
        /// Copies a file of the source path to the destination path.
        /// </summary>
        /// <param name="sourcePath">The source file to copy.</param>
        /// <param name="destinationPath">The full path of the target file.</param>
        /// <param name="overwriteDestination">True to overwrite the target file if it exists</param>
        /// <returns>True if the file is copied successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.CopyFile() use">
        /// public void CopyFile_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     bool Result = FileUtils1.CopyFile(@"C:\Field Data\Data\Transmit_SLA.log", @"C:\Field Data\Data\Temp");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.CopyFile() use">
        /// Dim Result As Boolean = FileUtils1.CopyFile("C:\Field Data\Data\Transmit_SLA.log", "C:\Field Data\Data\Temp")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Copies a file of the source path to the destination path.")]
        public bool CopyFile(string sourcePath, string destinationPath, bool overwriteDestination)
        {
            // Rejects a null or empty source path before any disk check.
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentNullException("sourcePath");

            // Rejects a null or empty destination path before any disk check.
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentNullException("destinationPath");

            //Check the source exists at the moment of performing the copy operation
            if (!File.Exists(sourcePath))
                return false;

            // Without overwrite, an existing destination gives false up front instead of letting
            // File.Copy throw.
            if (!overwriteDestination && File.Exists(destinationPath))
                return false;

            try
            {
                // The overwrite flag is passed on as well, so a destination that appears between
                // the check and the copy throws and is caught below.
                File.Copy(sourcePath, destinationPath, overwriteDestination);
            }
            catch (Exception ex)
            {
                // Logged, published and reported as false.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.CopyFile - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Success means both files exist afterwards; their contents are not compared.
            bool sourceExists = File.Exists(sourcePath);
            bool destCreated = File.Exists(destinationPath);

            return (sourceExists && destCreated);
        }

        /// <summary>
        /// Copies a file of the source path to the destination path, file will not be overwritten
        /// if destination path already exists.
        /// </summary>
        /// <param name="sourcePath">The source file to copy.</param>
        /// <param name="destinationPath">The full path of the target file.</param>
        /// <returns>True if the file is copied successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.CopyFile() use">
        /// public void CopyFile_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     bool Result = FileUtils1.CopyFile(@"C:\Field Data\Data\Transmit_SLA.log", @"C:\Field Data\Data\Temp");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.CopyFile() use">
        /// Dim Result As Boolean = FileUtils1.CopyFile("C:\Field Data\Data\Transmit_SLA.log", "C:\Field Data\Data\Temp")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Copies a file of the source path to the destination path.")]
        public bool CopyFile(string sourcePath, string destinationPath)
        {
            // Never overwrites, so an existing destination file gives false.
            return CopyFile(sourcePath, destinationPath, false);
        }

        /// <summary>
        /// Copies the contents of a directory to another directory.
        /// </summary>
        /// <param name="sourcePath">Relative or absolute path of the source location.</param>
        /// <param name="destinationPath">Relative or absolute path of the destination.</param>
        /// <param name="overwriteDestination">True or False.</param>
        /// <param name="message">Reference for error message.</param>
        /// <returns>True if the directory is copied successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.CopyDirectory() use">
        /// public void CopyDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///     string message;
        ///     bool Result = FileUtils1.CopyDirectory(@"c:\Field Data\Data", @"c:\Field Data\Temp", false, out message);
        ///     {
        ///         RaltaRix.Controls.MessageBox.Show ("CopyDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel);
        ///     }
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.CopyDirectory() use">
        /// bool Result = If(FileUtils1.CopyDirectory("c:\Field Data\Data", "c:\Field Data\Temp", false, message), message , "Directory Copied!")
        /// {
        ///     RaltaRix.Controls.MessageBox.Show("CopyDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel)
        /// } Else
        /// {
        ///     RaltaRix.Controls.MessageBox.Show("CopyDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel)
        /// }
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Copies the contents of a directory to another directory.")]
        public bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
        {
            // Rejects a null or empty source path; the out message is not yet assigned when this
            // throws.
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentNullException("sourcePath");

            // Rejects a null or empty destination path before message is set.
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentNullException("destinationPath");

            // Empty message means success; it is only filled from a caught exception.
            message = string.Empty;
            try
            {
                // The Visual Basic FileSystem call copies the whole tree; with overwrite off, an
                // existing target file makes it throw, which lands in the catch. Success here is
                // the absence of an exception, with no check of the disk afterwards.
                FileSystem.CopyDirectory(sourcePath, destinationPath, overwriteDestination);
                return true;
            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller, e.g. for display in a message box.
                message = ex.Message;
                // Holds the exception's Data entries so they can be published with it, which the
                // other methods do not do.
                NameValueCollection details = new NameValueCollection();

                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.CopyDirectory - An exception has been thrown.");

                // Copies each Data entry into the collection as key and value strings.
                foreach (DictionaryEntry system in ex.Data)
                {
                  details.Add(system.Key.ToString(), system.Value.ToString());    
                }
                
                // Published together with the collected details, then reported as false.
                Diagnostic.PublishException(ex, details);
                return false;
            }
        }

        /// <summary>
        /// Copies the contents of a directory to another directory, file will not be
        /// overwritten if destination path already exists.
        /// </summary>
        /// <param name="sourcePath">Relative or absolute path of the source location.</param>
        /// <param name="destinationPath">Relative or absolute path of the destination.</param>
        /// <param name="message">Reference for error message.</param>
        /// <returns>True if the directory is copied successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.CopyDirectory() use">
        /// public void CopyDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///     string message;
        ///     bool Result = FileUtils1.CopyDirectory(@"c:\Field Data\Data", @"c:\Field Data\Temp", out message);
        ///     {
        ///         RaltaRix.Controls.MessageBox.Show ("CopyDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel);
        ///     }
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.CopyDirectory() use">
        /// bool Result = If(FileUtils1.CopyDirectory("c:\Field Data\Data", "c:\Field Data\Temp", message), message , "Directory Copied!")
        /// {
        ///     RaltaRix.Controls.MessageBox.Show("CopyDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel)
        /// } Else
        /// {
        ///     RaltaRix.Controls.MessageBox.Show("CopyDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel)
        /// }
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Copies the contents of a directory to another directory, file will not be overwritten if destination path already exists")]
        public bool CopyDirectory(string sourcePath, string destinationPath, out string message)
            {
                 // Same as the four-argument overload with overwrite off; message carries any
                 // error text.
                 return CopyDirectory(sourcePath, destinationPath, false, out message);
            }
        
        /// <summary>
        /// Renames a directory.
        /// </summary>
        /// <param name="directoryPath">Absolute or relative directory path</param>
        /// <param name="newName">New name for the directory</param>
        /// <param name="message">Reference for error message</param>
        /// <returns>True if the directory is renamed successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.RenameDirectory() use">
        /// public void RenameDirectory_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///     string message;
        ///     bool Result = FileUtils1.RenameDirectory(@"C:\Temp2", "test.log", out message);
        ///     {
        ///         RaltaRix.Controls.MessageBox.Show ("RenameDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel);
        ///     }
        /// }
        /// 
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.RenameDirectory() use">
        /// bool Result = If(FileUtils1.RenameDirectory("C:\Temp2", "test.log", out message), message, "Directory Renamed!")
        /// { 
        ///     RaltaRix.Controls.MessageBox.Show("RenmaneDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel) 
        /// } Else
        /// {
        ///     RaltaRix.Controls.MessageBox.Show("RenameDirectory", message, RaltaRix.Controls.MessageBoxIcon.Warning, RaltaRix.Controls.MessageBoxButtons.OkCancel)
        /// }
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Renames a directory.")]
        public bool RenameDirectory(string directoryPath, string newName, out string message)
        {
            // Rejects a null or empty directory path; message stays unassigned when this throws.
            if (string.IsNullOrEmpty(directoryPath))
                throw new ArgumentNullException("directoryPath");

            // Rejects a null or empty new name before message is set.
            if (string.IsNullOrEmpty(newName))
                throw new ArgumentNullException("newName");

            // Stays empty unless the rename fails.
            message = string.Empty;
            try
            {
                // The new name is a bare name, not a path, and the directory stays in the same
                // parent, e.g. "C:\Temp2" with "test.log" becomes "C:\test.log"; a name containing
                // a path separator throws and is caught.
                FileSystem.RenameDirectory(directoryPath, newName);
                return true;
            }
            catch (Exception ex)
            {
                // Returns the exception text to the caller before logging.
                message = ex.Message;

                // Logged and published, then reported as false.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.RenameDirectory - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }
        }

        /// <summary>
        /// Creates a file.
        /// </summary>
        /// <param name="filePath">Absolute or relative path to the new file</param>
        /// <param name="overwriteDestination">True if override is wanted on existing file.</param>
        /// <returns>True if the file is created successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.CreateFile() use">
        /// public void CreateFile_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     bool Result = FileUtils1.CreateFile(@"C:/Temp2/test.log", false);
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.CreateFile() use">
        /// Dim Result As Boolean = FileUtils1.CreateFile("C:/Temp2/test.log", false)
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Creates a file at the specified file path.")]
        public bool CreateFile(string filePath, bool overwriteDestination = true)
        {
            // Rejects a null or empty file path before any disk access.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            // The default for overwriteDestination is true, so omitting it empties an existing
            // file; with false, an existing file gives false.
            if (!overwriteDestination && File.Exists(filePath))
                return false;

            try
            {
                // File.Create makes the file or truncates it to zero length; the stream is closed
                // at once so the file is not left open. A missing parent directory throws and is
                // caught.
                FileStream newFile = File.Create(filePath);
                newFile.Close();
            }
            catch (Exception ex)
            {
                // Logged, published and reported as false.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.CreateFile - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Success is confirmed by checking the disk after the stream is closed.
            return File.Exists(filePath);
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="filePath">Absolute or relative file path</param>
        /// <returns>True if the file is deleted successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.DeleteFile() use">
        /// public void Delete_File_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     bool Result = FileUtils1.DeleteFile(@"C:\Field Data\Temp\CRM_U3.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.DeleteFile() use">
        /// Dim Result As Boolean = FileUtils1.DeleteFile("C:\Field Data\Temp\CRM_U3.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Deletes a file at the given path")]
        public bool DeleteFile(string filePath)
        {
            // Rejects a null or empty file path before the existence check.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            // File.Delete does not throw for a missing file, so this check is what makes an absent
            // file return false.
            if (!File.Exists(filePath))
                return false;

            try
            {
                // Errors such as a read-only or locked file are caught below.
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                // Logged, published and reported as false.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.DeleteFile - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Success is judged by the file no longer existing after the delete.
            return File.Exists(filePath) ? false : true;
        }

        /// <summary>
        /// Checks if a file exists.
        /// </summary>
        /// <param name="filePath">Absolute or relative path</param>
        /// <returns>True if the file exists, otherwise false</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.FileExists() use">
        /// public void FileExists_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     bool Result = FileUtils1.FileExists(@"C:\Field Data\Temp\CRM_U3.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.FileExists() use">
        /// Dim Result As Boolean = FileUtils1.FileExists("C:\Field Data\Temp\CRM_U3.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Checks if a file exists at the specified path.")]
        public bool FileExists(string filePath)
        {
            // Rejects a null or empty file path before building the FileInfo.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            FileInfo fileInfo;
            try
            {
                // A malformed path throws here and is reported as false rather than as an
                // exception.
                fileInfo = new FileInfo(filePath);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.FileExists - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }

            // Also false when the path names a directory rather than a file.
            return fileInfo.Exists;
        }

        /// <summary>
        /// Moves a specified file to a new location.
        /// </summary>
        /// <param name="sourcePath">The name of the source file to move.</param>
        /// <param name="destinationPath">
        /// The full path to move the file to, including the file name of the destination
        /// file.
        /// </param>
        /// <returns>True if the file is moved successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.MoveFile() use">
        /// public void MoveFile_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     FileUtils1.MoveFile(@"D:\Temp\transmite_sla.log", @"C:\Temp\");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.MoveFile() use">
        /// FileUtils1.MoveFile("D:\Temp\transmite_sla.log", "C:\Temp\")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Moves a specific file to a new location.")]
        public bool MoveFile(string sourcePath, string destinationPath)
        {
            // Never overwrites, and the error message is dropped, so callers only see true or
            // false.
            string message;
            return MoveFile(sourcePath, destinationPath, false, out message);
        }

        /// <summary>
        /// Moves a specified file to a new location.
        /// </summary>
        /// <param name="sourcePath">The name of the source file to move.</param>
        /// <param name="destinationPath">path of destination</param>
        /// <param name="overwriteDestination">True if destination should be overwritten.</param>
        /// <param name="message">Message logged in case of exception.</param>
        /// <returns>True if the file is moved successfully, otherwise false.</returns>
        /// <example>
        /// <code language="C#" title="FileUtils.MoveFile() use">
        /// public void MoveFile_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///     string message;
        ///     FileUtils1.MoveFile(@"D:\Temp\transmite_sla.log", @"C:\Temp\", true, out message);
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.MoveFile() use">
        /// FileUtils1.MoveFile("D:\Temp\transmite_sla.log", "C:\Temp\", true, messsage)
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Moves a specific file to a new location.")]
        public bool MoveFile(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
        {
            // Rejects a null or empty source path; message stays unassigned when this throws.
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentNullException("sourcePath");

            // Rejects a null or empty destination path before message is set.
            if (string.IsNullOrEmpty(destinationPath))
                throw new ArgumentNullException("destinationPath");

            // Empty message means success.
            message = string.Empty;
            // A missing source is reported through message without being traced or published.
            if (!File.Exists(sourcePath))
            {
                message = "Could not find file '" + sourcePath + "'";
                return false;
            }
            try
            {
                // destinationPath is the full target file path, not a folder; success is the
                // absence of an exception, with no check of the disk afterwards.
                FileSystem.MoveFile(sourcePath, destinationPath, overwriteDestination);
                return true;
            }
            catch (Exception ex)
            {
                // Returns the exception text before logging and publishing.
                message = ex.Message;

                // Logged and published, then reported as false.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.MoveFile - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                return false;
            }
        }

        /// <summary>
        /// Finds list of file names that contains specified text in directory.
        /// </summary>
        /// <param name="directoryPath">The path of folder in which you want to search specified text</param>
        /// <param name="containsText">The text for which you are searching</param>
        /// <param name="ignoreCase">Flag true to ignore case else false</param>
        /// <param name="searchType">Whether to search only the top folder or all subfolders</param>
        /// <returns>Collection of file names that contains specified text</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>The <paramref name="directoryPath"/> is null or empty.</para>
        /// <para>The <paramref name="containsText"/> is null or empty.</para>
        /// </exception>        
        /// <example>
        /// <code language="C#" title="FileUtils.FindInFiles() use">
        /// public void FindInFiles_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     FileUtils1.FindInFiles(@"C:\Field Data\Temp", @"pdf", false, SearchOption.OnlyTopLevelDirectories);
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.FindInFiles() use">
        /// FileUtils1.FindInFiles("C:\Field Data\Temp", "pdf", false, SearchOption.OnlyTopLevelDirectories)
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Finds list of file names that contains specified text in directory.")]
        public string[] FindInFiles(string directoryPath,
                                    string containsText,
                                    bool ignoreCase,
                                    Microsoft.VisualBasic.FileIO.SearchOption searchType)
        {
            // Passes a null wildcard array, not an empty one, to the full overload.
            return FindInFiles(directoryPath, containsText, ignoreCase, searchType, null);
        }

        /// <summary>
        /// Finds list of file names that contains specified text in directory.
        /// </summary>
        /// <param name="directoryPath">The path of folder in which you want to search specified text</param>
        /// <param name="containsText">The text for which you are searching</param>
        /// <param name="ignoreCase">Flag true to ignore case else false</param>
        /// <param name="searchType">Whether to search only the top folder or all subfolders</param>
        /// <param name="fileWildcards">The file formats for which you want to search. Like txt,pdf, xml etc</param>
        /// <returns>Collection of file names that contains specified text</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>The <paramref name="directoryPath"/> is null or empty.</para>
        /// <para>The <paramref name="containsText"/> is null or empty.</para>
        /// </exception>        
        /// <example>
        /// <code language="C#" title="FileUtils.FindInFiles() use">
        /// public void FindInFiles_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     FileUtils1.FindInFiles(@"C:\Field Data\Temp", @"pdf", false, SearchOption.OnlyTopLevelDirectories, "*.txt", "*.pdf");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.FindInFiles() use">
        /// FileUtils1.FindInFiles("C:\Field Data\Temp", "pdf", false, SearchOption.OnlyTopLevelDirectories, "*.txt", "*.pdf")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Finds list of file names that contains specified text in directory.")]
        public string[] FindInFiles(string directoryPath,
                                    string containsText,
                                    bool ignoreCase,
                                    Microsoft.VisualBasic.FileIO.SearchOption searchType,
                                    params string[] fileWildcards)
        {
            // Rejects a null or empty folder path before searching.
            if (string.IsNullOrEmpty(directoryPath))
                throw new ArgumentNullException("directoryPath");

            // An empty search text is rejected as well, not just null.
            if (string.IsNullOrEmpty(containsText))
                throw new ArgumentNullException("containsText");

            try
            {
                // searchType is the Visual Basic SearchOption, which chooses between the top
                // folder only and all subfolders; the result lists the paths of files whose
                // contents include the text.
                ReadOnlyCollection<string> foundlist = FileSystem.FindInFiles(directoryPath, containsText, ignoreCase, searchType, fileWildcards);
                // The read-only collection is copied into a new array for the caller.
                return foundlist.ToArray();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.FindInFiles - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                // On failure this is null, while no matches gives an empty array, so callers must
                // tell the two apart.
                return null;
            }
        }

        #endregion

        #region Path Methods

        /// <summary>
        /// Combines an array of strings into a path.
        /// </summary>
        /// <param name="paths">
        /// An array of parts of the path. This is the only overload that allows for any number of
        /// strings to be combined. The first string does not need to end with a backslash (\),
        /// but it can. Using this overload does not cause an invalid path even if the strings do
        /// not end and begin with backslashes, respectively.
        /// </param>
        /// <returns>
        /// A string containing the combined paths. If one of the specified paths is a zero-length
        /// string, this method returns the other path.
        /// </returns>
        /// <example>
        /// <code language="C#" title="FileUtils.CombinePaths() use">
        /// public void CombinePaths_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     string Combined = FileUtils1.CombinePaths(@"H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest", @"obj\x86\Release", "ClassAnalysis_Info.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.CombinePaths() use">
        /// Dim Combined As String = FileUtils1.CombinePaths("H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest", "obj\x86\Release", "ClassAnalysis_Info.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Combines an array of strings into a path.")]
        public string CombinePaths(params string[] paths)
        {
            // Only a null array is rejected; null or empty elements are left to Path.Combine.
            if (paths == null)
                throw new ArgumentNullException("paths");

            // A rooted segment discards everything before it, e.g. ("C:\a", "D:\b") gives "D:\b";
            // errors are not caught.
            return Path.Combine(paths);
        }

        /// <summary>
        /// Returns the directory information for the specified path string.
        /// </summary>
        /// <param name="path">The path of a file or directory.</param>
        /// <returns>
        /// Directory information for path, or null if path denotes a root directory or is invalid.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>The <paramref name="path"/> is null or empty.</para>
        /// </exception>
        /// <example>
        /// <code language="C#" title="FileUtils.GetDirecoryName() use">
        /// public void GetDirecoryName_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     string Directory = FileUtils1.GetDirectoryName(@"H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetDirecoryName() use">
        /// Dim Directory As String = FileUtils1.GetDirectoryName("H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns the directory information for the specified path string")]
        public string GetDirectoryName(string path)
        {
            // Rejects a null or empty path before parsing.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            string directoryName = null;
            try
            {
                // Parses the text only, e.g. "C:\Temp\x.txt" gives "C:\Temp"; a root such as "C:\"
                // gives null.
                directoryName = Path.GetDirectoryName(path);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.GetDirectoryName - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                // Null here also stands for failure, so a null result can mean either a root or an
                // invalid path.
                return null;
            }

            return directoryName;
        }

        /// <summary>
        /// Returns the extension for the specified path string.
        /// </summary>
        /// <param name="path">A <see cref="System.String"/> containing the path string.</param>
        /// <returns>
        /// The extension for the specified path string. If path does not have extension
        /// information, GetExtension returns String.Empty.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>The <paramref name="path"/> is null or empty.</para>
        /// </exception>
        /// <example>
        /// <code language="C#" title="FileUtils.GetFileExtension() use">
        /// public void GetFileExtension_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     string Extension = FileUtils1.GetFileExtension(@"H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetFileExtension() use">
        /// Dim Extension As String = FileUtils1.GetFileExtension("H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns the extension for the specified path string.")]
        public string GetFileExtension(string path)
        {
            // Rejects a null or empty path before parsing.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            string fileExtension = null;
            try
            {
                // The period is kept, e.g. "report.txt" gives ".txt"; a path with no extension
                // gives an empty string.
                fileExtension = Path.GetExtension(path);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.GetFileExtension - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                // Null only on failure, which keeps it distinct from the empty string for a
                // missing extension.
                return null;
            }

            return fileExtension;
        }

        /// <summary>
        /// Returns the file name and extension of the specified path string.
        /// </summary>
        /// <param name="filePath">A <see cref="System.String"/> containing the path string.</param>
        /// <returns>The characters after the last directory character in path.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>The <paramref name="filePath"/> is null or empty.</para>
        /// </exception>
        /// <example>
        /// <code language="C#" title="FileUtils.GetFileNameWithExtension() use">
        /// public void GetFileName_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     string FileName = FileUtils1.GetFileName(@"H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetFileNameWithExtension() use">
        /// Dim FileName As String = FileUtils1.GetFileName("H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns the file name for the specified path string with the extension.")]
        public string GetFileName(string filePath)
        {
            // Rejects a null or empty path before parsing.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            string fileName = null;
            try
            {
                // Takes the text after the last directory separator, so "C:\Temp\" gives an empty
                // string.
                fileName = Path.GetFileName(filePath);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.GetFileName - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                // Null only on failure; an empty string means the path ended in a separator.
                return null;
            }

            return fileName;
        }

        /// <summary>
        /// Returns the file name of the specified path string without the extension.
        /// </summary>
        /// <param name="filePath">A <see cref="System.String"/> containing the path string.</param>
        /// <returns>The string returned by GetFileName, minus the last period (.) and all characters following it.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>The <paramref name="filePath"/> is null or empty.</para>
        /// </exception>
        /// <example>
        /// <code language="C#" title="FileUtils.GetFileNameWithoutExtension() use">
        /// public void GetFileNameWithoutExtension_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     string FileName = FileUtils1.GetFileNameWithoutExtension(@"H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetFileNameWithoutExtension() use">
        /// Dim FileName As String = FileUtils1.GetFileNameWithoutExtension("H:\My Documents\Visual Studio 2008\Projects\TheTest\TheTest\bin\x86\Release\ClassAnalysis_Info.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns the file name for the specified path string without the extension.")]
        public string GetFileNameWithoutExtension(string filePath)
        {
            // Rejects a null or empty path before parsing.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            string fileNameWithoutExtension = null;
            try
            {
                // Only the last extension is removed, e.g. "archive.tar.gz" gives "archive.tar".
                fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.GetFileNameWithoutExtension - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                // Null only on failure.
                return null;
            }

            return fileNameWithoutExtension;
        }

        /// <summary>
        /// Returns the absolute path for the specified path string.
        /// </summary>
        /// <param name="path">The file or directory for which to obtain absolute path information.</param>
        /// <returns>
        /// A <see cref="System.String"/> containing fully qualified location of path, such as
        /// "C:\MyFile.txt".
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// <para>The <paramref name="path"/> is null or empty.</para>
        /// </exception>
        /// <example>
        /// <code language="C#" title="FileUtils.GetFullPath() use">
        /// public void GetFullPath_Example()
        /// {
        ///     FileUtils FileUtils1 = new FileUtils();
        ///
        ///     string FullPath = FileUtils1.GetFullPath(@"bin\x86\Release\ClassAnalysis_Info.txt");
        /// }
        /// </code>
        /// <code language="RaltaRix.NET" title="FileUtils.GetFullPath() use">
        /// Dim FullPath As String = FileUtils1.GetFullPath("bin\x86\Release\ClassAnalysis_Info.txt")
        /// </code>
        /// </example>
        [MemberVisibility(MemberVisibilityLevel.SdkAndEndUser)]
        [System.ComponentModel.Description("Returns the absolute path for the specified path string.")]
        public string GetFullPath(string path)
        {
            // Rejects a null or empty path before resolving.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            string fullPath = null;
            try
            {
                // A relative path is resolved against the process's current directory, e.g.
                // "bin\a.txt" with current directory "C:\work" gives "C:\work\bin\a.txt".
                fullPath = Path.GetFullPath(path);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "FileUtils.GetFullPath - An exception has been thrown.");
                Diagnostic.PublishException(ex);

                // Null only on failure, e.g. a path with invalid characters.
                return null;
            }

            return fullPath;
        }

        #endregion

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Releases the unmanaged resources used by the component and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
		{
			// The internal container is released only on an explicit dispose; the null check
			// covers a dispose before initialization finished.
			if (disposing && (mComponents != null))
				mComponents.Dispose();
			// The base Component then handles its own cleanup, including removal from its site's
			// container.
			base.Dispose(disposing);
		}

        #endregion
    }
}

/*
 * Deletes and renames files and remembers the ones that fail so they can be retried. Failed
 * operations go into a case-insensitive pending table, which Serialize writes to the Config
 * manifest under the FileManagement node. On construction the manifest is loaded; this calls
 * Deserialize, which rebuilds the table and immediately retries every entry. While loading, saves
 * are held back, and one save follows if any retry succeeded. Outside loading, DeleteFile and
 * RenameFile save the manifest whenever they add or remove a pending entry.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;

using RaltaRix.TypeManagement;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;

namespace RaltaRix.Services {
  public class FileManagementService : IFileManagementService, ICustomSerialization {
    private IServiceProvider mServiceProvider;
    private IManifest mManifest;
    private bool mSaveManifest;
    private bool mLoading;
    private const string SERVICE_NODE_NAME = "FileManagement";
    private const string FILE_NODE_NAME = "File";
    private const string NAME_ATTRIB = "name";
    private const string OPERATION_ATTRIB = "operation";
    private const string RENAME_TO_ATTRIB = "renameTo";
    private const string PROCESS_FILES = "Ready to process {0} files";
    private const string PROCESSED_FILE = "Processed '{0}' file: {1}";

    /// <summary>
    /// Compares keys case-insensitively, so C:\Bin\A.dll and c:\bin\a.dll share one pending entry.
    /// Equals and GetHashCode both ignore case under the current culture, which keeps them
    /// consistent.
    /// </summary>
    private class FileNameComparer : IEqualityComparer<string> {
      public bool Equals(string x, string y) {
        return string.Compare(x, y, true) == 0;
      }

      public int GetHashCode(string obj) {
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj);
      }
    }

    /// <summary>
    /// Pending work for one file: the operation and, for Rename, the target name (null for Delete).
    /// </summary>
    private class FileInfo {
      public readonly Operation Operation;
      public readonly string AddtionalFileName;

      public FileInfo(Operation operation, string addtionalFileName) {
        this.Operation = operation;
        this.AddtionalFileName = addtionalFileName;
      }
    }

    private enum Operation {
      Delete=0,
      Rename
    }

    /// <summary>
    /// Keyed by the source file name, so there is at most one pending operation per name.
    /// </summary>
    private Dictionary<string, FileInfo> mPendingFiles = new Dictionary<string,FileInfo>(4, new FileNameComparer());

    /// <summary>
    /// mLoading is set before LoadState so that retries started from Deserialize do not save the
    /// manifest while it is still being read. Any successful retry sets mSaveManifest, and a single
    /// save follows. A missing manifest service throws ServiceNotAvailableException.
    /// </summary>
    public FileManagementService(IServiceProvider serviceProvider) {
      if (serviceProvider == null) {
        throw new ArgumentNullException("serviceProvider");
      }
      this.mServiceProvider = serviceProvider;
      IManifestService manifestService = this.mServiceProvider.GetService(typeof(IManifestService)) as IManifestService;
      if (manifestService == null) {
        throw new ServiceNotAvailableException(typeof(IManifestService));
      }
      mManifest = manifestService.GetManifest(ManifestFile.Config);
      mLoading = true;
      mManifest.LoadState(SERVICE_NODE_NAME, this);
      if (mSaveManifest) {
        mManifest.SaveState(SERVICE_NODE_NAME, this);
        mSaveManifest = false;
      }
      mLoading = false;
    }

    /// <summary>
    /// The keys are copied to an array first because DeleteFile and RenameFile add and remove
    /// entries, which would invalidate a live enumeration. A retry that fails again leaves its
    /// entry queued; one that succeeds removes it and flags the manifest for saving.
    /// </summary>
    private void ProcessPendingFiles() {
      if (mPendingFiles.Count > 0) {
        Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.FILE_MANAGEMENT_SERVICE, string.Format(PROCESS_FILES, mPendingFiles.Count));
        string[] fileNames = new string[mPendingFiles.Count];
        mPendingFiles.Keys.CopyTo(fileNames, 0);
        foreach (string fileName in fileNames) {
          FileInfo fileInfo = mPendingFiles[fileName];
          switch (fileInfo.Operation) {
            case Operation.Delete:
              if (DeleteFile(fileName)) {
                mSaveManifest = true;
              }
              break;
            case Operation.Rename:
              if (RenameFile(fileName, fileInfo.AddtionalFileName)) {
                mSaveManifest = true;
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// A file that does not exist counts as success, and any success clears a pending entry for the
    /// name. For a name ending in .dll, the .pdb and .tmp files with the same base name are removed
    /// too, so Foo.dll also removes Foo.pdb and Foo.tmp. On an exception, the error is published
    /// and the name is queued for a later delete. If an entry for the name already exists, it is
    /// kept unchanged.
    /// </summary>
    public bool DeleteFile(string fileName) {
      if (string.IsNullOrEmpty(fileName)) {
        throw new ArgumentNullException("fileName");
      }
      bool success;
      bool updateManifest = false;
      if (System.IO.File.Exists(fileName)) {
        try {
          // ticket #37069 - delete the associated pdb file if it is a DLL file, otherwise the filemanagement service will fail to delete it 
          bool isDotNetFile = fileName.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase);
          System.IO.File.Delete(fileName);

          if (isDotNetFile) {
            string pdbFile = Path.ChangeExtension(fileName, ".pdb");
            if (System.IO.File.Exists(pdbFile)) {
              System.IO.File.Delete(pdbFile);
            }
            string tmpFile = Path.ChangeExtension(fileName, ".tmp");
            if (System.IO.File.Exists(tmpFile)) {
              System.IO.File.Delete(tmpFile);
            }          
          }
          success = true;
          Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.FILE_MANAGEMENT_SERVICE, string.Format(PROCESSED_FILE, mPendingFiles.Count, Operation.Delete));
        }
        catch (Exception ex) {
          success = false;
          Diagnostic.PublishException(ex, null);

          if (!mPendingFiles.ContainsKey(fileName)) {
            mPendingFiles.Add(fileName, new FileInfo(Operation.Delete, null));
            updateManifest = true;
          }
        }
      }
      else {
        success = true;
      }
      if (success && mPendingFiles.ContainsKey(fileName)) {
        mPendingFiles.Remove(fileName);
        updateManifest = true;
      }
      // Saves are skipped during construction, where mSaveManifest and the constructor take over.
      if (!mLoading & updateManifest) {
        mManifest.SaveState(SERVICE_NODE_NAME, this);
      }
      return success;
    }

    /// <summary>
    /// An existing target file is deleted first so that Move can succeed, and a missing source
    /// counts as success. On failure, any pending entry for the old name is replaced with this
    /// rename, so the latest target wins. On success, any pending entry for the old name is
    /// dropped.
    /// </summary>
    public bool RenameFile(string oldFileName, string newFileName) {
      if (string.IsNullOrEmpty(oldFileName)) {
        throw new ArgumentNullException("oldFileName");
      }
      if (string.IsNullOrEmpty(newFileName)) {
        throw new ArgumentNullException("newFileName");
      }

      bool success;
      bool updateManifest = false;
      if (System.IO.File.Exists(oldFileName)) {
        try {
          if (System.IO.File.Exists(newFileName)) {
            System.IO.File.Delete(newFileName);
          }
          System.IO.File.Move(oldFileName, newFileName);
          success = true;
          Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.FILE_MANAGEMENT_SERVICE, string.Format(PROCESSED_FILE, mPendingFiles.Count, Operation.Rename));
        }
        catch (Exception ex) {
          success = false;
          Diagnostic.PublishException(ex, null);

          if (mPendingFiles.ContainsKey(oldFileName)) {
            mPendingFiles.Remove(oldFileName);
          }

          mPendingFiles.Add(oldFileName, new FileInfo(Operation.Rename, newFileName));
          updateManifest = true;
        }
      }
      else {
        success = true;
      }
      if (success && mPendingFiles.ContainsKey(oldFileName)) {
        mPendingFiles.Remove(oldFileName);
        updateManifest = true;
      }
      if (!mLoading & updateManifest) {
        mManifest.SaveState(SERVICE_NODE_NAME, this);
      }
      return success;
    }

    #region ICustomSerialization Members

    /// <summary>
    /// Writes one File element per pending entry, such as name="a.dll" operation="Rename"
    /// renameTo="b.dll". The operation is stored as its enum name, which Deserialize parses back.
    /// </summary>
    public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider) {
      XmlElement element = document.CreateElement(name);
      foreach (string fileName in mPendingFiles.Keys) {
        FileInfo fileInfo = mPendingFiles[fileName];
        XmlElement fileElement = document.CreateElement(FILE_NODE_NAME);
        XmlAttribute attribute = document.CreateAttribute(NAME_ATTRIB);
        attribute.Value = fileName;
        fileElement.Attributes.Append(attribute);
        attribute = document.CreateAttribute(OPERATION_ATTRIB);
        attribute.Value = fileInfo.Operation.ToString();
        fileElement.Attributes.Append(attribute);
        if (fileInfo.Operation == Operation.Rename) {
          attribute = document.CreateAttribute(RENAME_TO_ATTRIB);
          attribute.Value = fileInfo.AddtionalFileName;
          fileElement.Attributes.Append(attribute);
        }
        element.AppendChild(fileElement);
      }
      return element;
    }

    /// <summary>
    /// Rebuilds the table from the File elements and then runs the retries at once, so loading
    /// state changes files on disk. Entries without a name are skipped, and for a repeated name the
    /// first entry wins. A missing operation attribute means Delete; any other value goes through a
    /// case-sensitive Enum.Parse, which throws for text that is neither an Operation name nor a
    /// number.
    /// </summary>
    public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider) {
      mPendingFiles.Clear();

      if (navigator == null || !navigator.HasChildren) {
        return;
      }
      XPathNavigator[] navs = SerializationHelper.SelectNavigators(navigator, FILE_NODE_NAME);
      if (navs != null) {
        foreach (XPathNavigator nav in navs) {
          string fileName = SerializationHelper.GetAttributeValue(nav, NAME_ATTRIB, null);
          if (!string.IsNullOrEmpty(fileName)) {
            if (!mPendingFiles.ContainsKey(fileName)) {
              string operationStr = SerializationHelper.GetAttributeValue(nav, OPERATION_ATTRIB, null);
              Operation operation;
              if (string.IsNullOrEmpty(operationStr)) {
                operation = Operation.Delete;
              }
              else {
                operation = (Operation)Enum.Parse(typeof(Operation), operationStr);
              }
              string newFileName;
              if (operation == Operation.Rename) {
                // renameTo is read only for Rename entries; Delete entries store null.
                newFileName = SerializationHelper.GetAttributeValue(nav, RENAME_TO_ATTRIB, null);
              }
              else {
                newFileName = null;
              }
              mPendingFiles.Add(fileName, new FileInfo(operation, newFileName));
            }
          }
        }
      }
      ProcessPendingFiles();
    }

    #endregion
  }
}

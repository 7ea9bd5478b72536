/*
 * Gives string, binary and object access to the resources stored in one file whose path is set by
 * Initialize. The file is read into the resource helper only on first use, and each change is
 * written back when AutoSave is on, or later by an explicit Save. One lock guards both the first
 * load and every helper access, so operations from several threads reach the helper one at a time.
 */
namespace Torrovio.Design.Services;

using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using IResourceHelper = Torrovio.Core.Shared.Services.IResourceHelper;

[Service(typeof(IResourceManager), ServiceType.Singleton, SupportedContainers.Studio)]
public class ResourceManager : IResourceManager
{
    private readonly object mLock = new();
    private readonly IFileService mFileService;
    private readonly ISerializerService mSerializerService;
    private readonly IResourceHelper mResourceHelper;
    private string mFileName;
    private bool mAutoSave;
    /// <summary>
    /// Set once the file has been read; SaveResources does nothing until then, so a save never
    /// overwrites a file that was not loaded.
    /// </summary>
    private bool mLoaded = false;

    public ResourceManager(IFileService fileService, ISerializerService serializerService, IResourceHelper resourceHelper)
    {
        mFileService = fileService;
        mSerializerService = serializerService;
        mResourceHelper = resourceHelper;
    }

    public string Path => mFileName;

    public bool AutoSave => mAutoSave;

    /// <summary>
    /// Also called again on rename; it changes the path but keeps mLoaded, so content already
    /// loaded is written to the new path on the next save rather than re-read.
    /// </summary>
    public void Initialize(string uri, bool autoSave)
    {
        if (string.IsNullOrEmpty(uri))
        {
            throw new ArgumentNullException(nameof(uri));
        }

        mFileName = uri;
        mAutoSave = autoSave;
    }

    public void Add(string resourceName, string resourceValue)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        // Every operation loads first so the helper holds the file's content before it is read or
        // changed.
        LoadResources();
        lock (mLock)
        {
            mResourceHelper.Add(resourceName, resourceValue);
            // With AutoSave off the change stays in memory until Save is called.
            SaveResources(AutoSave);
        }
    }

    public void AddBinary(string resourceName, byte[] resourceValue)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        LoadResources();
        lock (mLock)
        {
            mResourceHelper.Add(resourceName, resourceValue);
            SaveResources(AutoSave);
        }
    }

    public void AddObject(string resourceName, object resourceValue)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        LoadResources();
        lock (mLock)
        {
            mResourceHelper.Add(resourceName, resourceValue);
            SaveResources(AutoSave);
        }
    }

    public bool Delete(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        LoadResources();
        lock (mLock)
        {
            // Nothing is written when the name was not present.
            if (!mResourceHelper.Delete(resourceName))
            {
                return false;
            }

            SaveResources(AutoSave);
            return true;
        }
    }

    public void Clear()
    {
        LoadResources();
        lock (mLock)
        {
            mResourceHelper.Clear();
            SaveResources(AutoSave);
        }
    }

    public string Get(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        LoadResources();
        lock (mLock)
        {
            return mResourceHelper.Get<string>(resourceName);
        }
    }

    public T Get<T>(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        LoadResources();
        lock (mLock)
        {
            return mResourceHelper.Get<T>(resourceName);
        }
    }

    public byte[] GetBinary(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        LoadResources();
        lock (mLock)
        {
            return mResourceHelper.Get<byte[]>(resourceName);
        }
    }

    public object GetObject(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName));
        }

        LoadResources();
        lock (mLock)
        {
            return mResourceHelper.Get(resourceName);
        }
    }

    /// <summary>
    /// Writes even when AutoSave is off, but still not before the first load.
    /// </summary>
    public void Save()
    {
        SaveResources(true);
    }

    private void LoadResources()
    {
        // quick check
        if (mLoaded)
        {
            return;
        }

        lock (mLock)
        {
            // double check for sure
            if (mLoaded)
            {
                return;
            }

            // The path must already be set by Initialize; the helper is initialised from the
            // file's whole text.
            var content = mFileService.ReadAllText(Path);
            mResourceHelper.Initialize(content);
            mLoaded = true;
        }
    }

    private void SaveResources(bool save)
    {
        if (!mLoaded || !save)
        {
            return;
        }

        // An empty resource set deletes the file instead of writing an empty one, for example
        // after Clear or after deleting the last resource.
        if (mResourceHelper.Model.Resources.Count == 0)
        {
            if (mFileService.FileExists(Path))
            {
                mFileService.DeleteFile(Path);
            }

            return;
        }

        var serializedResource = mSerializerService.Serialize(mResourceHelper.Model);
        mFileService.WriteAllText(Path, serializedResource);
    }
}

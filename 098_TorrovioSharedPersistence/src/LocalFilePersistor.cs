/*
 * Stores and reads serialized objects as text files on the local file system, leaving file and
 * directory access to injected services and the conversion to ISerializerService. Loads treat a
 * missing file as an ordinary outcome and return null, default or false instead of throwing. Saves
 * create the parent directory when needed and report success by checking that the file exists
 * afterwards. The overloads taking a name treat the file as a JSON object of sections keyed by
 * that name, reading one section or merging an instance into an existing file.
 */
using System;
using System.IO;

namespace Torrovio.Shared.Persistence
{
    class LocalFilePersistor : IPersistor
    {
        private readonly ISerializerService mSerializerService;
        private readonly IFileService mFileService;
        private readonly IDirectoryService mDirectoryService;

        public LocalFilePersistor(ISerializerService serializerService, IFileService fileService, IDirectoryService directoryService)
        {
            // Every dependency is required; a null one fails at construction rather than at first
            // use.
            mSerializerService = serializerService ?? throw new ArgumentNullException(nameof(serializerService));
            mFileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            mDirectoryService = directoryService ?? throw new ArgumentNullException(nameof(directoryService));
        }

        public string Load(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            return !mFileService.FileExists(fileName) ? null : mFileService.ReadAllText(fileName);
        }

        public bool Load(string fileName, Type type, out object instance)
        {
            var content = Load(fileName);

            // A missing file and an empty file both end here, so the serializer is never called
            // with empty text.
            if (string.IsNullOrEmpty(content))
            {
                instance = null;
                return false;
            }

            instance = mSerializerService.Deserialize(content, type);
            // A file whose content deserializes to null, such as the text null, also reports
            // false.
            return instance != null;
        }

        public T Load<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (!mFileService.FileExists(fileName))
            {
                // For value types the default is returned, e.g. 0 for int, so a missing file
                // cannot be told apart from a stored zero.
                return default(T);
            }

            var contents = mFileService.ReadAllText(fileName);
            return mSerializerService.Deserialize<T>(contents);
        }

        public T Load<T>(string fileName, string name)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (!mFileService.FileExists(fileName))
            {
                return default(T);
            }

            var contents = mFileService.ReadAllText(fileName);
            return mSerializerService.Deserialize<T>(contents, name);
        }

        public string LoadContent(string fileName, string name)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (!mFileService.FileExists(fileName))
            {
                return null;
            }

            var contents = mFileService.ReadAllText(fileName);
            return mSerializerService.DeserializeContent(contents, name);
        }

        public bool Save(string fileName, object instance)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            var content = mSerializerService.Serialize(instance);

            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            return SaveFile(fileName, content);
        }

        public bool Save(string fileName, object instance, string name)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Merging needs an existing document; a missing file is never created here and the
            // call simply reports false.
            if (!mFileService.FileExists(fileName))
            {
                return false;
            }

            var content = mFileService.ReadAllText(fileName);
            // The stored text is passed as the base document and the serializer returns the whole
            // file with the named section replaced or added.
            var merged = mSerializerService.Serialize(instance, content, name);
            return SaveFile(fileName, merged);
        }

        public bool Save(string fileName, string content)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // The content is written as given, with no serialization or emptiness check.
            return SaveFile(fileName, content);
        }

        #region Private methods

        private bool SaveFile(string fileName, string content)
        {
            // For example, data/cfg/app.json creates data/cfg first so that writing into a new
            // folder works.
            var directory = Path.GetDirectoryName(fileName);

            if (!mDirectoryService.DirectoryExists(directory))
            {
                mDirectoryService.CreateDirectory(directory);
            }

            mFileService.WriteAllText(fileName, content);
            // Success means only that the file exists after the write; the content is not read
            // back.
            return mFileService.FileExists(fileName);
        }

        #endregion
    }
}

/*
 * Creates a new LocalFilePersistor on every call, all sharing the three services passed in here.
 */
namespace Torrovio.Shared.Persistence
{
    public class PersistorFactory : IPersistorFactory
    {
        private readonly ISerializerService mSerializerService;
        private readonly IFileService mFileService;
        private readonly IDirectoryService mDirectoryService;

        public PersistorFactory(ISerializerService serializerService, IFileService fileService, IDirectoryService directoryService)
        {
            // Nulls are not checked here; LocalFilePersistor's constructor throws for them when
            // CreatePersistor is first called.
            mSerializerService = serializerService;
            mFileService = fileService;
            mDirectoryService = directoryService;
        }

        public IPersistor CreatePersistor()
        {
            return new LocalFilePersistor(mSerializerService, mFileService, mDirectoryService);
        }
    }
}

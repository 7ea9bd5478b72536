#region Using Directives

using System.IO;

using RaltaRix;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

#endregion

namespace Torrovio.Environments.Design.Services
{
    /// <summary>
    /// Reads and writes the project's environments file (<see cref="EnvironmentConsts.ENVIRONMENTS_FILE"/>), the file the
    /// runtime reads the overrides from. With no such file the model is empty.
    /// </summary>
    [Service(typeof(IEnvironmentOverrideLoader), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class EnvironmentOverrideLoader : IEnvironmentOverrideLoader
    {
        #region Private members

        private readonly IProjectContentService mProjectContentService;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly ISerializerService mSerializerService;
        private readonly IFileService mFileService;

        #endregion

        #region Constructor

        public EnvironmentOverrideLoader(IProjectContentService projectContentService, IProjectInformationService projectInformationService,
                                         ISerializerService serializerService, IFileService fileService)
        {
            mProjectContentService = projectContentService;
            mProjectInformationService = projectInformationService;
            mSerializerService = serializerService;
            mFileService = fileService;
        }

        #endregion

        #region Public members

        /// <inheritdoc />
        public EnvironmentOverrideModel GetModel()
        {
            if (!mProjectContentService.TryGetContent(EnvironmentConsts.ENVIRONMENTS_FILE, out string content) || string.IsNullOrWhiteSpace(content))
            {
                return new EnvironmentOverrideModel();
            }

            return mSerializerService.Deserialize<EnvironmentOverrideModel>(content) ?? new EnvironmentOverrideModel();
        }

        /// <inheritdoc />
        public void Save(EnvironmentOverrideModel environmentOverrideModel)
        {
            var path = Path.Combine(Path.GetDirectoryName(mProjectInformationService.ProjectPath), EnvironmentConsts.ENVIRONMENTS_FILE);
            mFileService.WriteAllText(path, mSerializerService.Serialize(environmentOverrideModel));
        }

        #endregion
    }
}

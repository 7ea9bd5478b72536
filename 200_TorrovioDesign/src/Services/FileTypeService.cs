/*
 * Classifies a workspace path into a FileTypeClassification and gives it a name and a display
 * name. GetFileClassification starts from the file type reported by the file support service and
 * that type's enum description. Any type outside the qualified list stays Default. Asset-root
 * paths become Asset. Files that are in the workspace index and scoped by the automation helper
 * are split by type: application files become public or private methods according to the
 * component's IsExternal flag, and Windows Forms designers become application forms.
 * GetDirectoryClassification only does an asset check, and the service keeps no state beyond the
 * services set in the constructor.
 */
namespace Torrovio.Design.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torrovio.Core;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Services;
    using Torrovio.Core.Shared;
    using Torrovio.Shared;
    using global::RaltaRix.Design;
    using Torrovio.RaltaRix.Design;
    using Torrovio.Studio.Shared;
    using Torrovio.RaltaRix;

    /// <summary>
    /// Implementation of the <see cref="IFileTypeService"/> which helps in determining the type of the file based on the designer's name and extension.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IFileTypeService), ServiceType.Project)]
    public class FileTypeService : IFileTypeService
    {
        private readonly IFileSupportService mFileSupportService;
        private readonly IEnumService mEnumService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IAssetManager mAssetManager;

        /// <summary>
        /// The suffixes are appended to the enum name of the file type so each classification gets
        /// a distinct name; for example eWin_Application under an asset root becomes
        /// "eWin_Application_Asset".
        /// </summary>
        private const string PUBLIC_SUFFIX = "_Public";
        private const string PRIVATE_SUFFIX = "_Private";
        /// <summary>
        /// These display names replace the enum description entirely for scoped files, whereas
        /// ASSET_DISPLAY_NAME_SUFFIX is appended to the description.
        /// </summary>
        private const string PUBLIC_DISPLAY_NAME = "Public method";
        private const string PRIVATE_DISPLAY_NAME = "Private method";
        private const string APP_FORM_SUFFIX = "_Application";
        private const string APP_FORM_DISPLAY_NAME = "Private form";
        private const string ASSET_SUFFIX = "_Asset";
        private const string ASSET_DISPLAY_NAME_SUFFIX = " asset";
        private const string PROJECT_DISPLAY_NAME = "Project";

        /// <summary>
        /// Contains list of all the file types for which the qualifiers are supported.
        /// </summary>
        private readonly List<KnownFileType> mQualifiedFileTypes = new List<KnownFileType>()
        {
            KnownFileType.eWin_Application,
            KnownFileType.eWinForm_Designer,
            KnownFileType.eWinVB_Designer,
            KnownFileType.eWPFForm_Designer,
            KnownFileType.eWPF_Application
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTypeService"/> class.
        /// </summary>
        /// <param name="fileSupportService">Instance of <see cref="IFileSupportService"/></param>
        /// <param name="enumService">Instance of <see cref="IEnumService"/></param>
        /// <param name="workspaceIndexService">Instance of <see cref="IWorkspaceIndexService"/></param>
        /// <param name="studioScopedAutomationHelper">Instance of <see cref="IStudioScopedAutomationHelper"/></param>
        /// <param name="componentInfoService">Instance of <see cref="IComponentInfoService"/></param>
        /// <param name="assetManager">Instance of <see cref="IAssetManager"/></param>
        public FileTypeService(IFileSupportService fileSupportService, IEnumService enumService, IWorkspaceIndexService workspaceIndexService, IStudioScopedAutomationHelper studioScopedAutomationHelper, IComponentInfoService componentInfoService, IAssetManager assetManager)
        {
            this.mFileSupportService = fileSupportService;
            this.mEnumService = enumService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mStudioScopedAutomationHelper = studioScopedAutomationHelper;
            this.mComponentInfoService = componentInfoService;
            this.mAssetManager = assetManager;
        }
    
        /// <summary>
        /// Returns list of all the file types for which the qualifiers are supported.
        /// </summary>
        /// <returns>Returns list of all the file types for which the qualifiers are supported.</returns>
        public IEnumerable<KnownFileType> GetQualifiedFileTypes()
        {
            // Returns the same list instance on every call; GetFileClassification uses this method
            // for its membership test.
            return this.mQualifiedFileTypes;
        }

        /// <summary>
        /// Processes the designer information to determine designer file name, display name and file type based on the file extension and designer name.
        /// </summary>
        /// <param name="path">Represents path of the designer being processed.</param>
        /// <param name="name">Will be the determined name of designer.</param>
        /// <param name="displayName">Will be the determined display name of designer.</param>
        /// <returns>Returns the type of file.</returns>
        public FileTypeClassification GetFileClassification(string path, out string name, out string displayName)
        {
            // Null, empty or whitespace paths are rejected before any service is queried, so the
            // out parameters are never assigned on this path.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Determine the file type of the path provided to it.
            KnownFileType fileType = this.mFileSupportService.GetFileType(path);
            // name and displayName are set before any branch, so every return below has them
            // assigned; a Default result keeps the plain enum name and description.
            name = fileType.ToString();
            displayName = this.mEnumService.GetDescription(fileType);
            // Only the five types in the qualified list can receive a non-default classification;
            // every other type returns here.
            if (!this.GetQualifiedFileTypes().Contains(fileType))
            {
                return FileTypeClassification.Default;
            }

            // The asset check runs before the index and scope checks, so an asset-root file is
            // classified as Asset even if it would also be scoped.
            if (this.mAssetManager.IsAssetRoot(path))
            {
                // eWinForm_Designer has no case here, so a Windows Forms designer under an asset
                // root keeps its plain name and display name but is still returned as Asset.
                switch (fileType)
                {
                    case KnownFileType.eWin_Application:
                    case KnownFileType.eWPFForm_Designer:
                    case KnownFileType.eWPF_Application:
                    case KnownFileType.eWinVB_Designer:
                        name += ASSET_SUFFIX;
                        displayName += ASSET_DISPLAY_NAME_SUFFIX;
                        break;
                }

                return FileTypeClassification.Asset;
            }

            // the designer shows up as the single file in the index
            FileInformation fileInfo = this.mWorkspaceIndexService.GetFile(path);
            // A path missing from the workspace index has no id to check for scoping, so it falls
            // back to Default.
            if (fileInfo == null)
            {
                return FileTypeClassification.Default;
            }

            // Only scoped files are classified further; an unscoped qualified file returns
            // Default.
            if (this.mStudioScopedAutomationHelper.IsScoped(fileInfo.Id))
            {
                // eWinVB_Designer, eWPFForm_Designer and eWPF_Application have no case in this
                // switch and reach the Default return below.
                switch (fileType)
                {
                    case KnownFileType.eWin_Application:
                        // The design component is looked up by the index file id, and IsExternal
                        // chooses the result; for example an external one yields
                        // "eWin_Application_Public" with display name "Public method".
                        IDesignComponent designComponent = this.mComponentInfoService.GetDesignComponent(new ComponentIdentity(fileInfo.Id));
                        if (designComponent.ComponentInfo.IsExternal)
                        {
                            name += PUBLIC_SUFFIX;
                            displayName = PUBLIC_DISPLAY_NAME;
                            return FileTypeClassification.PublicMethod;
                        }
                        else
                        {
                            name += PRIVATE_SUFFIX;
                            displayName = PRIVATE_DISPLAY_NAME;
                            return FileTypeClassification.PrivateMethod;
                        }
                    case KnownFileType.eWinForm_Designer:
                        name += APP_FORM_SUFFIX;
                        displayName = APP_FORM_DISPLAY_NAME;
                        return FileTypeClassification.ApplicationForm;
                }
            }

            return FileTypeClassification.Default;
        }

        /// <summary>
        /// Gets the classification for a workspace directory
        /// </summary>
        /// <param name="path">Path of the directory being processed.</param>
        /// <param name="name">Will be the determined name of the directory type.</param>
        /// <param name="displayName">Will be the determined display name of the directory type.</param>
        /// <returns>Returns the classification of the directory.</returns>
        public FileTypeClassification GetDirectoryClassification(string path, out string name, out string displayName)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            // Directories are only classified when the asset manager reports a project asset, and
            // the name is then fixed rather than derived from a file type.
            if (this.mAssetManager.IsProjectAsset(path))
            {
                name = "Project_Asset";
                displayName = "Project  asset";
                return FileTypeClassification.Asset;
            }

            // For any other directory both out values are null, unlike GetFileClassification,
            // which always sets them to at least the enum name and description.
            name = null;
            displayName = null;
            return FileTypeClassification.Default;
        }
    }
}

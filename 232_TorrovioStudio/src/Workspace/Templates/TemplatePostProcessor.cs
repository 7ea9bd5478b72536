using System;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace.Root;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Performs post-processing for template generated assets.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class TemplatePostProcessor
        : ITemplatePostProcessor
    {
        private readonly IDIProvider mDIProvider;
        /// <summary>
        /// Not readonly because it is resolved lazily, and only when a description actually has to
        /// be written.
        /// </summary>
        private IFileInformationService mFileInformationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplatePostProcessor" /> class.
        /// </summary>
        /// <param name="diProvider">The service to get instances.</param>
        public TemplatePostProcessor(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        /// <summary>
        /// Post-processes a template generated asset.
        /// </summary>
        /// <param name="path">The path to the file to update.</param>
        /// <param name="item">The asset configuration.</param>
        public void PostProcess(string path, TemplateItemModel item)
        {
            // An empty path is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // With no description the file is left untouched and the file information service is
            // never resolved.
            if (string.IsNullOrEmpty(item.Description))
            {
                return;
            }

            if (mFileInformationService == null)
            {
                mFileInformationService = mDIProvider.GetInstance<IFileInformationService>();
            }

            mFileInformationService.SetFileDescription(path, item.Description);
        }
    }
}

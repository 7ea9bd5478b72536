using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using RaltaRix.Adapters;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The content of a designer tab: the view the file's type names (its [DesignerView], through the file support
    /// service), in a container of its own under the studio's, with the view model of the view's name (its name and
    /// "Model") as its data context. The view model is initialized with that container and the file's information;
    /// a design component file (an XmlDesignerFile type: its XML holds the component) has its component loaded into the
    /// container first and attached to the file; the container then serves the component's target factories (an adapter's)
    /// and the verbs of the designer's selection. No designer, view model or load gives null: the tab shows its error.
    /// </summary>
    [Service(typeof(IContentProvider), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ContentProvider : IContentProvider
    {
        private const string VIEW_MODEL_SUFFIX = "Model";

        private readonly IFileSupportService mFileSupportService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDesignerStackLoader mDesignerStackLoader;
        private readonly IDIContainerFactory mContainerFactory;
        private readonly ILogger mLogger;

        public ContentProvider(IFileSupportService fileSupportService, IWorkspaceIndexService workspaceIndexService,
            IDesignerStackLoader designerStackLoader, IDIContainerFactory containerFactory, ILogger logger)
        {
            mFileSupportService = fileSupportService;
            mWorkspaceIndexService = workspaceIndexService;
            mDesignerStackLoader = designerStackLoader;
            mContainerFactory = containerFactory;
            mLogger = logger;
        }

        public ContentControl GetContentControl(IServiceProvider serviceProvider, string fileName)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            var file = mWorkspaceIndexService.GetFile(fileName);
            if (file == null || !mFileSupportService.TryGetDesignerInfo(fileName, out var designerInfo))
            {
                mLogger.LogError<ContentProvider>(ShellLoggerConsts.SHELL, "No designer for: " + fileName);
                return null;
            }

            var viewModelType = GetViewModelType(designerInfo.ViewType);
            if (viewModelType == null)
            {
                mLogger.LogError<ContentProvider>(ShellLoggerConsts.SHELL, $"No view model for designer {designerInfo.ViewType}: {fileName}");
                return null;
            }

            var container = mContainerFactory.CreateContainer(serviceProvider);
            try
            {
                var view = (ContentControl)Activator.CreateInstance(designerInfo.ViewType);
                var viewModel = (IContentProviderViewModel)container.GetInstance(viewModelType);
                if (designerInfo.Attribute.XmlDesignerFile)
                {
                    container.AddSingleton<IDesignerPathService, DesignerPathService>();
                    container.GetInstance<IDesignerPathService>().Initialize(file.Path);
                    var designComponent = mDesignerStackLoader.Load(container, file.Id);
                    container.AddService(typeof(ITargetFactoryService), new TargetFactoryService(designComponent.Site.Container));
                    container.AddSingleton<IDesignerVerbService, DesignerVerbService>();
                    container.GetInstance<IDesignerVerbService>().Initialize(designComponent, designComponent);
                    mWorkspaceIndexService.UpdateData(file.Path, designComponent, container);
                }

                viewModel.Initialize(container, file);
                view.DataContext = viewModel;
                return view;
            }
            catch (Exception ex)
            {
                mLogger.LogError<ContentProvider>(ShellLoggerConsts.SHELL, ex, "Failed to load designer: " + fileName);
                mWorkspaceIndexService.UpdateData(file.Path, null, null);
                container.Dispose();
                return null;
            }
        }

        private static Type GetViewModelType(Type viewType)
        {
            Type[] types;
            try
            {
                types = viewType.Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }

            var name = viewType.Name + VIEW_MODEL_SUFFIX;
            return types.Where(t => t.Name == name && !t.IsAbstract && typeof(IContentProviderViewModel).IsAssignableFrom(t))
                .OrderByDescending(t => CommonPrefix(t.Namespace, viewType.Namespace))
                .FirstOrDefault();
        }

        // the view model nearest to the view: the longest namespace the two share
        private static int CommonPrefix(string a, string b)
        {
            var i = 0;
            while (a != null && b != null && i < a.Length && i < b.Length && a[i] == b[i])
            {
                i++;
            }

            return i;
        }
    }
}

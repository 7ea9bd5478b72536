using System.Windows;
using System.Windows.Controls;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.TypeManagement;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Shared;

namespace Torrovio.Studio.Plugin.Services
{
	/// <summary>
	/// Service providing the explorer controls.
	/// </summary>
	[Service(typeof(IExplorerContentProvider))]
	public class ExplorerContentProvider : IExplorerContentProvider, IDisposable
	{
		#region Consts
		private const string TORROVIO_OVERVIEW_DLL = "Torrovio.ProjectOverview.dll";
		private const string TORROVIO_STUDIO = "Torrovio.RobotStudio.exe";
		#endregion

		#region Member Variables

		/// <summary>
		/// Both assemblies are searched for in the directory of this assembly; so is this assembly, the one library
		/// that holds the studio's explorer views (ProjectExplorerView) here.
		/// </summary>
		private readonly IEnumerable<string> mExplorerProviderAssemblies = new List<string> { TORROVIO_STUDIO, TORROVIO_OVERVIEW_DLL, System.IO.Path.GetFileName(typeof(ExplorerContentProvider).Assembly.Location) };
		private List<ExplorerInfo> mExplorerControls;
		private readonly ITypeAttributeDiscoveryService mTypeAttributeDiscoveryService;
		private readonly IDIProvider mDiProvider;
		private IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IFileService mFileService;

		#endregion Member Variables

		#region Constructors

		public ExplorerContentProvider(IDIProvider diProvider, ITypeAttributeDiscoveryService typeAttributeDiscoveryService, IWorkspaceIndexService workspaceIndexService, IFileService fileService)
		{
			mTypeAttributeDiscoveryService = typeAttributeDiscoveryService;
			mDiProvider = diProvider;

			mWorkspaceIndexService = workspaceIndexService;

			mFileService = fileService;
			// Attached in the constructor. Dispose detaches it and nulls the field so a second
			// Dispose does nothing.
			workspaceIndexService.Closed += WorkspaceIndexService_Closed;

		}
		/// <summary>
		/// Cleans up subscribed events.
		/// </summary>
		public void Dispose()
		{
			if (mWorkspaceIndexService != null)
			{
				mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
				mWorkspaceIndexService = null;
			}
		}
		#endregion Constructors

		#region IExplorerContentProvider Implementation

		#region Events
		/// <summary>
		/// Event raised when the selection within an explorer view changes.
		/// </summary>
		public event EventHandler<KnownExplorerType> SelectionChanged;
		#endregion Events

		/// <summary>
		/// Returns all available explorers transforming the modes, if needed.
		/// </summary>
		/// <returns>All available explorers.</returns>
		public IEnumerable<ExplorerInfo> GetExplorerControls()
		{
			// The built list is reused until the workspace closes. Each call returns a new
			// ordering by DisplayOrder.
			if (mExplorerControls != null)
			{
				return mExplorerControls.OrderBy(e => e.DisplayOrder);
			}

			mExplorerControls = new List<ExplorerInfo>();
			string searchDirectory = mFileService.GetDirectoryName(GetType().Assembly.Location);
			var types = new List<Type>();
			mExplorerProviderAssemblies.ForEach(assembly =>
			{
				types.AddRange(mTypeAttributeDiscoveryService.GetAttributedTypes(searchDirectory, assembly, typeof(ExplorerControlAttribute), false));
			});

			foreach (Type type in types)
			{
				ExplorerControlAttribute attribute = type.GetCustomAttributes<ExplorerControlAttribute>(false).First();

				// Types sharing an ExplorerType are merged into one entry. The first type found
				// sets its order, name and add-to-project flag.
				ExplorerInfo explorerInfo = mExplorerControls.FirstOrDefault(e => e.ExplorerType == attribute.ExplorerType);
				if (explorerInfo == null)
				{
					explorerInfo = new ExplorerInfo(attribute.DisplayOrder, attribute.ExplorerType, attribute.DisplayName,
													attribute.AddItemToProject);
					mExplorerControls.Add(explorerInfo);
				}

				// Resolves the interface type when the attribute names one, otherwise the concrete
				// type. A result that is not a ContentControl becomes null.
				ContentControl contentControl = attribute?.ExplorerInterfaceType != null
											? mDiProvider.GetInstance(attribute.ExplorerInterfaceType) as ContentControl
											: mDiProvider.GetInstance(type) as ContentControl;

				switch (attribute.ContentType)
				{
					case ExplorerControlContentType.Content:
						explorerInfo.Content = contentControl;
						// Selection changes are forwarded only from view models implementing
						// IExplorerSelectionProvider.
						if (explorerInfo.Content.DataContext is IExplorerSelectionProvider explorerContentViewModel)
						{
							explorerContentViewModel.SelectionChanged += OnSelectionChanged;
						}
						break;
					case ExplorerControlContentType.Properties:
						explorerInfo.PropertiesControl = contentControl;
						break;
				}
			}
			return mExplorerControls.OrderBy(e => e.DisplayOrder);
		}


		/// <summary>
		/// Gets if project properties is supported given an explorer type.
		/// </summary>
		/// <param name="explorerType">Explorer type.</param>
		/// <returns>True, if the explorer supports project properties; otherwise False.</returns>
		public bool SupportsProjectProperties(KnownExplorerType explorerType)
		{
			ExplorerInfo explorerInfo = mExplorerControls?.FirstOrDefault(e => e.ExplorerType == explorerType);
			// Returns true when the explorer is unknown, has no selection-providing view model, or
			// has nothing selected. It returns false only while a selection exists.
			return !(explorerInfo?.Content?.DataContext is IExplorerSelectionProvider propertyEditor) ||
									!propertyEditor.IsSelected();
		}

		#endregion IExplorerContentProvider Implementation

		#region Event Handlers

		/// <summary>
		/// Cleanups the explorer control when the workspace is closed.
		/// </summary>
		private void WorkspaceIndexService_Closed(object sender, EventArgs e)
		{
			if (mExplorerControls != null)
			{
				// Dropping the list makes the next GetExplorerControls call rediscover types and
				// resolve new controls.
				mExplorerControls.Clear();
				mExplorerControls = null;
			}
		}

		/// <summary>
		/// Event hander for handling selection changes in one of the explorers.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="args">Event arguments.</param>
		private void OnSelectionChanged(object sender, EventArgs args)
		{
			// The sending view model is matched to its explorer through the content's DataContext.
			ExplorerInfo explorerInfo = mExplorerControls?.FirstOrDefault(e => e.Content?.DataContext == sender);

			// Forward event to client passing the known explorer type.
			if (explorerInfo != null)
			{
				SelectionChanged?.Invoke(this, explorerInfo.ExplorerType);
			}
		}

		#endregion
	}
}

/*
 * Chooses which directory collector serves GetFiles. It is either the collector obtained from the
 * original service provider in the constructor, or a project collector resolved through the DI
 * provider when Initialize is called. Before Initialize, or if it resolves to null, requests fall
 * back to the original collector, and path and patterns pass through unchanged.
 */
using System.Collections.Generic;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Studio.Workspace {
	public class WorkspaceDirectoryFileCollector : IWorkspaceDirectoryFileCollector {

		public WorkspaceDirectoryFileCollector (IOriginalServiceProvider originalServiceProvider, IDIProvider diProvider) {

			mDIProvider = diProvider;
			mDirectoryFileCollector = originalServiceProvider.GetInstance<IDirectoryFileCollector>();
		}

		public void Initialize () {
			
			mProjectDirectoryFileCollector = mDIProvider.GetInstance<IProjectDirectoryFileCollector>();
		}
		
		public IEnumerable<string> GetFiles (string path, IEnumerable<string> excludePatterns, 
			IEnumerable<string> includePatterns) {

			return GetService().GetFiles(path, excludePatterns, includePatterns);
		}

		private IDirectoryFileCollector GetService () {

			return mProjectDirectoryFileCollector ?? mDirectoryFileCollector;
		}

		private readonly IDIProvider mDIProvider;
		private readonly IDirectoryFileCollector mDirectoryFileCollector;
		private IDirectoryFileCollector mProjectDirectoryFileCollector;
	}
}

/*
 * Supplies the unwrapped file, directory and file-collector services from a private container
 * built on first request, giving the wrappers a fallback other than themselves. Any other type
 * throws. Initialize ignores its argument, so the list of replaced types stays fixed.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Studio.Exports;
using System;
using System.Linq;

namespace Torrovio.ProjectAnalyzer.Services
{
	public class ProjectAnalyzerOriginalServiceProvider : IOriginalServiceProvider
	{
		private readonly Type[] mReplacedTypes = { typeof(IFileService), typeof(IDirectoryService), typeof(IDirectoryFileCollector) };
		private IDIContainer mContainer;

		public void Initialize(params Type[] replacedTypes)
		{
		}

		public T GetInstance<T>()
		{
			if(!mReplacedTypes.Contains(typeof(T)))
			{
				// Other services must come from the main container, so a request for one fails
				// loudly rather than returning a second instance.
				throw new ApplicationException(
					$"Type: '{typeof(T)}' has not been replaced.  Please obtain instance from applications primary DI Container.");
			}

			if(mContainer == null)
			{
				mContainer = new DIContainer();
				mContainer.RegisterCoreServices();
				mContainer.ResolveDependencies();
				mContainer.AddSingleton<IDirectoryFileCollector, DirectoryFileCollector>();
			}

			return mContainer.GetInstance<T>();
		}
	}
}

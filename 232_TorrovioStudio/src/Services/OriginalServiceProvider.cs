/*
 * Serves instances from a separate container of core services, but only for the types passed to
 * Initialize, which must be called first. Requests for any other type throw and must be served by
 * the main container instead. The separate container is built on the first allowed request and
 * then reused.
 */
using System;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;

namespace Torrovio.Studio.Services
{
	public class OriginalServiceProvider : IOriginalServiceProvider
	{
		private IDIContainer mContainer;
		private Type[] mReplacedTypes;

		public void Initialize( params Type[] replacedTypes )
		{
			mReplacedTypes = replacedTypes ??
				throw new ArgumentNullException( nameof( replacedTypes ) );
		}

		public T GetInstance<T>()
		{
			if( mReplacedTypes == null )
			{
				throw new ApplicationException( "Not initialized" );
			}

			if( !mReplacedTypes.Contains( typeof( T ) ) )
			{
				throw new ApplicationException( $"Type: '{typeof( T )}' has not been replaced.  Please obtain instance from applications primary DI Container." );
			}

			if( mContainer == null )
			{
				mContainer = new DIContainer();
				mContainer.RegisterCoreServices();
				mContainer.AddSingleton<IDirectoryFileCollector, DirectoryFileCollector>();
				mContainer.ResolveDependencies();
			}

			return mContainer.GetInstance<T>();
		}
	}
}

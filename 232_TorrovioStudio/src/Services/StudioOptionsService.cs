/*
 * Holds one shared StudioOptions instance: GetOptions creates a default one on first use, and
 * SetOptions replaces it with any non-null value.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
	[Registration(RegistrationType.Singleton)]
	public class StudioOptionsService : IStudioOptionsService
	{
		private StudioOptions mOptions;

		public StudioOptions GetOptions ()
		{
			return mOptions ?? (mOptions = new StudioOptions ());
		}

		public void SetOptions (StudioOptions options)
		{
			if(options == null)
				throw new ArgumentNullException (nameof (options));

			mOptions = options;
		}
	}
}

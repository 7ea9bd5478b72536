/*
 * Interrogation service for web adapters: the base constructor runs first with the given adapter
 * and provider, and only after that is a non-WebAdapter rejected with NotSupportedException.
 */
using System;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for WebInterrogationService.
	/// </summary>
	public class WebInterrogationService : InterrogationService
	{
		#region Instance Variables

		private WebAdapter mAdapter;

		#endregion

		#region Constructors

		public WebInterrogationService(IAdapter adapter, IInterrogationTargetProvider provider)
			: base(adapter, provider)
		{
			mAdapter = adapter as WebAdapter;
			if (mAdapter == null)
				throw new System.NotSupportedException(
					"The WebInterrogationService can only support classes that inherit from WebAdapter."
				);
		}

		#endregion

	}
}

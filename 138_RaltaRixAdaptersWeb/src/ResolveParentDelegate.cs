using System;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Resolves the parent of a newly created element of an Internet Explorer document by application
	/// specific logic; the handler sets <see cref="ResolveParentEventArgs.ParentTarget"/>.
	/// </summary>
	public delegate void ResolveParentDelegate(Object sender, ResolveParentEventArgs args);
}

/*
 * Says whether a control is a container, whether that flag can change, and whether its children
 * are static.
 */
using System;

namespace RaltaRix.Adapters
{
	public interface IHierarchyControl
	{
		Boolean IsContainer { get; set; }
        Boolean CanModifyIsContainer { get; }
        Boolean StaticChildren { get; }
	}
}

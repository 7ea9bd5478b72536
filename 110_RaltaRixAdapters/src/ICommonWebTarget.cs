/*
 * A web target exposing its tag name, parent element, id, class, attribute values, outer HTML and
 * whether it is a container.
 */
using System;

namespace RaltaRix.Adapters
{
	public interface ICommonWebTarget : ITarget
	{
		String TagName { get; }

		ICommonWebTarget ParentElement { get; }

		Boolean GetId(out String id);

		Boolean GetClass(out String className);

		Boolean GetAttributeValue(String attribName, out String attribValue);

		String OuterHtml { get; }

		Boolean IsContainer { get; }
	}
}

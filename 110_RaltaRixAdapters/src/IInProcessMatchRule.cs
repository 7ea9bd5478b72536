/*
 * A match rule that can also turn itself into a serialized object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters
{
	public interface IInProcessMatchRule : IMatchRule
	{
		Object Serialize();
	}
}

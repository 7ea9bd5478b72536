/*
 * Declares loading of script types by id, all at once, or per container, with throwIfInvalid
 * defaulting to true.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Services
{
    public interface IScriptTypeLoader
	{
		Type GetScriptType(string scriptId, bool throwIfInvalid = true);

		IEnumerable<Type> GetScriptTypes();

		IEnumerable<Type> GetScriptTypes(string containerId, bool throwIfInvalid = true);
	}
}

/*
 * Carries the details of an assembly whose types changed: the assembly and project names, an
 * untyped project id and the affected types, all set by the constructor.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a modified assembly.
	/// </summary>
	public class AssemblyTypesModifedEventArgs : EventArgs
	{
		/// <summary>
		/// Initialize a new instance of <see cref="AssemblyTypesModifedEventArgs"/>.
		/// </summary>
		public AssemblyTypesModifedEventArgs(string assemblyName, string projectName, object projectId, IEnumerable<Type> types)
		{
			AssemblyName = assemblyName;
			ProjectName = projectName;
            ProjectId = projectId;
			Types = types;
		}

		/// <summary>
		/// The name of the modified assembly.
		/// </summary>
		public string AssemblyName { get; private set; }
		public string ProjectName { get; private set; }
        /// <summary>
        /// Unlike the other properties this one has a public setter and is typed as object, so
        /// handlers may replace it and must cast it themselves.
        /// </summary>
        public object ProjectId { get; set; }
		public IEnumerable<Type> Types { get; private set; }
	}
}

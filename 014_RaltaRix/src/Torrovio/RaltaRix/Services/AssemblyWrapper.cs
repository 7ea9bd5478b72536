using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Torrovio.RaltaRix.Services
{
	[DebuggerDisplay("{FullName}")]
	public class AssemblyWrapper : IAssembly
	{
		private readonly Assembly mAssembly;

		#region IAssembly Members

		public string FullName => mAssembly.FullName;
		public Assembly Assembly => mAssembly;
		public string Location => mAssembly.Location;


		/// <summary>
		/// Creates an <see cref="AssemblyWrapper"/> instance.
		/// </summary>
		/// <param name="assembly"><see cref="Assembly"/> instance to wrap.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="assembly"/> is <see langword="null"/>.</exception>
		public AssemblyWrapper(Assembly assembly)
		{
			mAssembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
		}

		public AssemblyName GetName()
		{
			return mAssembly.GetName();
		}

		public IEnumerable<Type> GetTypes()
		{
			return mAssembly.GetTypes();
		}

		public Type GetType(string typeName)
		{
			if (string.IsNullOrWhiteSpace(typeName))
			{
				throw new ArgumentNullException(nameof(typeName));
			}

			return mAssembly.GetType(typeName, false);
		}

		public IEnumerable<AssemblyName> GetReferencedAssemblies()
		{
			return mAssembly.GetReferencedAssemblies();
		}

		public IEnumerable<string> GetResourceNames()
		{
			return mAssembly.GetManifestResourceNames();
		}

		[ExcludeFromCodeCoverage]
		public string GetResourceString(string resourceFileName, string resourceName)
		{
			if (string.IsNullOrEmpty(resourceFileName))
			{
				throw new ArgumentNullException(nameof(resourceFileName));
			}

			if (string.IsNullOrEmpty(resourceName))
			{
				throw new ArgumentNullException(nameof(resourceName));
			}

			ResourceManager resources = new ResourceManager(resourceFileName, Assembly);
			return resources.GetString(resourceName);
		}

		public Stream GetResourceStream(string resourceName)
		{
			if (string.IsNullOrEmpty(resourceName))
			{
				throw new ArgumentNullException(nameof(resourceName));
			}

			return mAssembly.GetManifestResourceStream(resourceName);
		}
		#endregion
	}
}

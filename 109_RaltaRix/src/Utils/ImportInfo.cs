/*
 * Hold the descriptions used while importing: ImportInfo records a named item with its reference
 * project id, identities and type, and ReferenceInfo pairs a reference project id with an assembly
 * name. Every ImportInfo constructor chains into the six-argument one, which is the only place its
 * fields are set.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Torrovio.Core.Shared.Services;
using RaltaRix.Runtime;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Utils {
	/// <summary>
	/// This class is used to store the vairous items used in importing
	///		References
	///		Extension Methods
	///		Ext Props
	///		Etc
	/// </summary>
	public class ImportInfo {
		public object ReferenceProjectId {get; private set;}
		public string Name {get; set;}
		public System.Type Type {get; private set;}
		public string TypeName {get; private set;}
		public ComponentIdentity Id {get; private set;}
		public ComponentIdentity OriginalId {get; private set;}

		public ImportInfo(string name, object referenceProjectId, ComponentIdentity id, ComponentIdentity originalId, System.Type type, string typeName) {
			Name = name;
			ReferenceProjectId = referenceProjectId;
			Type = type;
			Id = id;
			OriginalId = originalId;

			// A live Type wins over the supplied name: TypeName becomes type.FullName whenever
			// type is non-null, and typeName is used only when type is null.
			if (type != null)
				TypeName = type.FullName;
			else
				TypeName = typeName;
		}
		/// <summary>
		/// Generates a fresh Id from the type's short name; this overload and the other type-based
		/// ones read type.Name or type.FullName, so they need a non-null type.
		/// </summary>
		public ImportInfo(string name, object referenceProjectId, System.Type type, ComponentIdentity originalId) : this(name, referenceProjectId, ComponentIdentity.Generate(type.Name), originalId, type, type.FullName) {
		}
		public ImportInfo(string name, object referenceProjectId, ComponentIdentity id, ComponentIdentity originalId, System.Type type) : this(name, referenceProjectId, id, originalId, type, type.FullName) {
		}
		public ImportInfo(string name, object referenceProjectId, ComponentIdentity id, ComponentIdentity originalId, string typeName) : this(name, referenceProjectId, id, originalId, null, typeName) {
		}
		public ImportInfo(string name, object referenceProjectId, System.Type type) : this(name, referenceProjectId, ComponentIdentity.Empty, ComponentIdentity.Empty, type, type.FullName) {
		}
		/// <summary>
		/// The string-only form leaves Type null and both identities Empty.
		/// </summary>
		public ImportInfo(string name, string referenceProjectId, string typeName) : this(name, referenceProjectId, ComponentIdentity.Empty, ComponentIdentity.Empty, null, typeName) {
		}

		/// <summary>
		/// Displays as the type name.
		/// </summary>
		public override string ToString() {
			return TypeName;
		}


	}

	public class ReferenceInfo {
		public ReferenceInfo(string referenceProjectId, string assemblyName) : this(referenceProjectId, new AssemblyName(assemblyName)) {
		}
		public ReferenceInfo(string referenceProjectId, AssemblyName assemblyName) {
			ReferenceProjectId = referenceProjectId;
			AssemblyName = assemblyName;
		}
		public string ReferenceProjectId {get; private set;}
		public Guid ReferenceProjectGuid {
			get {
				// A null or empty id gives Guid.Empty; an "ID-" prefix is stripped before parsing,
				// so "ID-" followed by a GUID text and the bare GUID text give the same value.
				// Text that is not a GUID makes the Guid constructor throw FormatException.
				if (string.IsNullOrEmpty(ReferenceProjectId))
					return Guid.Empty;

				if (ReferenceProjectId.StartsWith("ID-"))
					return new Guid(ReferenceProjectId.Substring("ID-".Length));
				else
					return new Guid(ReferenceProjectId);
			}
		}
		public AssemblyName AssemblyName {get; private set;}
	}
}

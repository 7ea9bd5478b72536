/*
 * Custom serialization contracts. An object writes itself as an XmlElement and reads itself back
 * from an XPath navigator. A component creator resolves types and builds objects, instance
 * descriptors and components. Component info gathers a component's type, dependencies, references
 * and runtime flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Design;
using RaltaRix.Serialization.CodeDom;
using VeracodeAttributes;
using RaltaRix.TypeManagement;

namespace RaltaRix.Serialization
{
	#region ICustomSerialization

	public interface ICustomSerialization
	{
		/// <summary>
		/// The owning XmlDocument is passed in, and an XmlElement belongs to the document that
		/// created it, so the element must be built from that document.
		/// </summary>
		XmlElement Serialize( XmlDocument document, string name, IServiceProvider serviceProvider );
		void Deserialize( XPathNavigator navigator, IServiceProvider serviceProvider );
	}

	#endregion

    #region IComponentCreator

    public interface IComponentCreator
    {
        Type GetType(string type);
        Type GetType(string assembly, string typeName);
        object CreateObject(Type objectClass);
        object CreateObject(Type objectClass, object[] args);
        /// <summary>
        /// isComplete matches the flag of the same name on InstanceDescriptor. The result is still
        /// returned as object.
        /// </summary>
        object CreateInstanceDescriptor(Type objectClass, MemberInfo member, object[] args, bool isComplete);
        IComponent CreateComponent(Type componentClass);
        IComponent CreateComponent(Type componentClass, string name);
        IComponent CreateDesignComponent(Type type, string name);
    }

    #endregion
    
    #region IComponentInfo
    
    public interface IComponentInfo : ICustomSerialization, ICodeDomDataProvider
    {
        Type Type { get; }
        ICollection<DesignComponentDependency> Dependencies { get; }
        IAssemblyReferences AssemblyReferences { get; }
        IDynamicAssemblyReferences DynamicAssemblyReferences { get; }
        IFileReferences FileReferences { get; }
        /// <summary>
        /// BuildReferences has the same IFileReferences type as FileReferences but is a separate
        /// property.
        /// </summary>
        IFileReferences BuildReferences { get; }
        IComponent Component { get; set; }
        Version DocumentVersion { get; }
        bool StartAtRuntime { get; set; }
        /// <summary>
        /// Matches the IExternalizable member of the same name, but this interface does not inherit
        /// IExternalizable.
        /// </summary>
        bool IsExternal { get; set; }
    }

	#endregion
}

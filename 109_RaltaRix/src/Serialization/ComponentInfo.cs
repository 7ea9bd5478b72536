/*
 * Records which component type and assembly a designed component came from, together with its
 * dependency list and four reference collections, and round-trips all of it through XML. Assigning
 * Component captures the site name, type name and assembly name. Serialize then builds a
 * ComponentInfo element from those values, the dependency list, each reference collection's own
 * element and two flags read from the IDesignComponent service. Deserialize walks that element's
 * children by name and fills the same fields back in. SerializeCodeDomData runs Serialize with the
 * provider given at construction and returns the XML text.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.Security;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Serialization;

[DesignerSerializer(typeof(CodeDomDataSerializer), typeof(CodeDomSerializer))]
public class ComponentInfo : IComponentInfo, ICustomSerialization, ICodeDomDataProvider
{
    #region XML Constants

    private const string COMPONENT_INFO_ELEMENT               = "ComponentInfo";
    private const string ATTRIB_VALUE                         = "Value";
    private const string ATTRIB_PROJECT_ID                    = "ProjectId";
    private const string ATTRIB_ID                            = "Id";
    private const string ATTRIB_IS_USED                       = "IsUsed";
    private const string ELEMENT_TYPE                         = "Type";
    private const string ELEMENT_ASSEMBLY                     = "Assembly";
    private const string ELEMENT_ASSEMBLY_REFERENCES          = "AssemblyReferences";
    private const string ELEMENT_DYNAMIC_ASSEMBLY_REFERENCES   = "DynamicAssemblyReferences";
    private const string ELEMENT_FILE_REFERENCES              = "FileReferences";
    private const string ELEMENT_BUILD_REFERENCES             = "BuildReferences";
    private const string ELEMENT_DEPENDENCIES                 = "Dependencies";
    private const string ELEMENT_DEPENDENCY                   = "Dependency";
    private const string ELEMENT_START_AT_RUNTIME             = "StartAtRuntime";
    private const string ELEMENT_EXTERNAL                     = "External";

    #endregion

    #region Private Properties

    /// <summary>
    /// Site name taken by the Component setter; it is used only to decorate ToString and is not
    /// written to XML.
    /// </summary>
    string mName;
    string mType;
    string mAssembly;
    /// <summary>
    /// Set only by the Component setter and never by Deserialize, so Type stays null after a load
    /// until a component is assigned.
    /// </summary>
    Type mComponentType;
    IAssemblyReferences mAssemblyReferences;
    IDynamicAssemblyReferences mDynamicAssemblyReferences;
    IFileReferences mFileReferences;
    IServiceProvider mServiceProvider;
    IFileReferences mBuildReferences;
    readonly List<DesignComponentDependency> mDependencies = new();
    readonly System.Collections.Specialized.StringDictionary mDesignComponentReferences = new();
    /// <summary>
    /// Starts at 1.0 and changes only through the internal DocumentVersion setter; Serialize does
    /// not write it.
    /// </summary>
    Version mDocumentVersion= new(1,0);

    #endregion

    #region Constructors

    /// <summary>
    /// Delegates with no CodeDom data, so CodeDomData starts null.
    /// </summary>
    public ComponentInfo(IAssemblyReferences references, IDynamicAssemblyReferences dynamicReferences, IFileReferences fileReferences, IFileReferences buildReferences, IServiceProvider serviceProvider)
        : this(references, dynamicReferences, fileReferences, buildReferences, serviceProvider, null)
    {
    }

    public ComponentInfo(IAssemblyReferences references, IDynamicAssemblyReferences dynamicReferences, IFileReferences fileReferences, IFileReferences buildReferences, IServiceProvider serviceProvider, string codeDomData)
    {
        // Only these four arguments are checked; Serialize and Deserialize later dereference every
        // reference collection without further checks.
        if (references == null)
        {
            throw new ArgumentNullException(nameof(references));
        }
        if (dynamicReferences == null)
        {
            throw new ArgumentNullException(nameof(dynamicReferences));
        }
        if (fileReferences == null)
        {
            throw new ArgumentNullException(nameof(fileReferences));
        }
        if (serviceProvider == null)
        {
            throw new ArgumentNullException(nameof(serviceProvider));
        }
        mAssemblyReferences = references;
        mDynamicAssemblyReferences = dynamicReferences;
        mFileReferences = fileReferences;
        mBuildReferences = buildReferences;
        mServiceProvider = serviceProvider;
        mCodeDomData = codeDomData;
    }

    public ComponentInfo(IEnumerable<DesignComponentDependency> dependencies)
    {
        // A null sequence leaves the list empty; the reference collections and service provider
        // stay null with this constructor.
        dependencies?.ForEach(d=>mDependencies.Add(d));
    }

    public ComponentInfo()
    {
    }

    #endregion

    #region Public Properties

    public Type Type => mComponentType;

    public ICollection<DesignComponentDependency> Dependencies => mDependencies;

    public IAssemblyReferences AssemblyReferences => mAssemblyReferences;

    public IDynamicAssemblyReferences DynamicAssemblyReferences => mDynamicAssemblyReferences;

    public IFileReferences FileReferences => mFileReferences;

    public IFileReferences BuildReferences => mBuildReferences;

    [Obsolete("Could be used for future UserControl support - don't delete")]
    public System.Collections.Specialized.StringDictionary DesignComponentReferences => mDesignComponentReferences;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IComponent Component
    {
        get => null;
        set
        {
            // A null value is ignored, so any previously captured name, type and assembly are
            // kept.
            if (value != null)
            {
                var comp = value;
                if (comp is not IDesignComponent designComp)
                {
                    throw new ArgumentException(string.Format("Component {0} must be a IDesignComponent", comp));
                }
                // The component must already be sited, because the name comes from its Site.
                mName = designComp.Site.Name;
                mComponentType = comp.GetType();
                mType = mComponentType.FullName;
                mAssembly = mComponentType.Assembly.FullName;
            }
        }
    }

    public Version DocumentVersion
    {
        get => mDocumentVersion;
        internal set => mDocumentVersion=value;
    }

    public bool StartAtRuntime { get; set; }

    public bool IsExternal { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// For a component sited as "button1", this gives "RaltaRix.Serialization.ComponentInfo:
    /// button1"; before Component is set, only the type name is returned.
    /// </summary>
    public override string ToString()
    {
        if(mName != null)
        {
            return base.ToString() + ": " + mName;
        }
        return base.ToString();
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Produces an element of the form &lt;name Value="innerText"/&gt;; Type, Assembly,
    /// StartAtRuntime and External are all written this way and read back through the Value
    /// attribute.
    /// </summary>
    XmlElement CreateSimpleElement(XmlDocument document, string name, string innerText)
    {
        var returnElement = document.CreateElement(name);
        var valueAttrib = document.CreateAttribute(ATTRIB_VALUE);
        valueAttrib.InnerText = innerText;
        returnElement.Attributes.Append(valueAttrib);
        return returnElement;
    }
    #endregion

    #region ICustomSerialization Members
    /// <summary>
    /// The root element is always named by COMPONENT_INFO_ELEMENT; Deserialize relies on the child
    /// element names written below, not on their order.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedParameter.Global")]
    public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
    {
        if (document == null)
        {
            throw new ArgumentNullException(nameof(document));
        }
        if (serviceProvider == null)
        {
            throw new ArgumentNullException(nameof(serviceProvider));
        }

        //top level element for this component's info
        var returnElement = document.CreateElement(COMPONENT_INFO_ELEMENT);

        //type element has simple form
        returnElement.AppendChild(CreateSimpleElement(document, ELEMENT_TYPE, mType));

        //assembly (version?) element has simple form
        returnElement.AppendChild(CreateSimpleElement(document, ELEMENT_ASSEMBLY, mAssembly));
            
        //dependencies element
        returnElement.AppendChild(SerializeDependencies(document));

        //assembly references
        var assemblyReferencesElement = mAssemblyReferences.Serialize(document,  ELEMENT_ASSEMBLY_REFERENCES, serviceProvider);
        returnElement.AppendChild(assemblyReferencesElement);

        //dynamic assembly references
        var dynamicAssemblyReferencesElement = mDynamicAssemblyReferences.Serialize(document, ELEMENT_DYNAMIC_ASSEMBLY_REFERENCES, serviceProvider);
        returnElement.AppendChild(dynamicAssemblyReferencesElement);

        //file references
        var fileReferencesElement = mFileReferences.Serialize(document,  ELEMENT_FILE_REFERENCES, serviceProvider);
        returnElement.AppendChild(fileReferencesElement);

        //build references
        var buildReferencesElement = mBuildReferences.Serialize(document,  ELEMENT_BUILD_REFERENCES, serviceProvider);
        returnElement.AppendChild(buildReferencesElement);

        // The design component comes from the provider passed to this call, not from
        // mServiceProvider.
        var designComponent = serviceProvider.GetService<IDesignComponent>(true);
        // Serializing overwrites the StartAtRuntime property, so after a save it reflects the
        // design component's answer at that moment.
        StartAtRuntime= designComponent.ShouldStartAtRuntime();
        returnElement.AppendChild(CreateSimpleElement(document, ELEMENT_START_AT_RUNTIME, StartAtRuntime.ToString()));

        // The External element is written only when the value is true, so a false value leaves no
        // trace; on load, its absence leaves IsExternal unchanged.
        if (designComponent is IExternalizable externalizableItem)
        {
            if (externalizableItem.IsExternal)
            {
                returnElement.AppendChild(CreateSimpleElement(document, ELEMENT_EXTERNAL, true.ToString()));
            }
        }

        return returnElement;
    }

    [SuppressMessage("ReSharper", "UnusedParameter.Global")]
    public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }
        if (serviceProvider == null)
        {
            throw new ArgumentNullException(nameof(serviceProvider));
        }

        //we've been passed in the component info navigator
        if (!navigator.HasChildren)
        {
            return;
        }

        // Children are matched by element name, so their order does not matter, and names that are
        // not recognised are skipped.
        navigator.MoveToFirstChild();
            
        do
        {
            if (navigator.Name == ELEMENT_TYPE)
            {
                mType = SerializationHelper.GetAttributeValue(navigator, ATTRIB_VALUE);
            }
            else if (navigator.Name == ELEMENT_DEPENDENCIES)
            {
                // Each child deserializer receives a clone, so it can move freely while this
                // navigator stays on the current child for MoveToNext.
                DeserializeDependencies(navigator.Clone());
            }
            else if (navigator.Name == ELEMENT_ASSEMBLY)
            {
                mAssembly = SerializationHelper.GetAttributeValue(navigator, ATTRIB_VALUE);
            }
            else if (navigator.Name == ELEMENT_ASSEMBLY_REFERENCES)
            {
                //deserialize the assmbly references
                mAssemblyReferences.Deserialize(navigator.Clone(), serviceProvider);
            }
            else if (navigator.Name == ELEMENT_DYNAMIC_ASSEMBLY_REFERENCES)
            {
                //deserialize the dynamic assembly references
                mDynamicAssemblyReferences.Deserialize(navigator.Clone(), serviceProvider);
            }
            else if (navigator.Name == ELEMENT_FILE_REFERENCES)
            {
                //deserialize the file references
                mFileReferences.Deserialize(navigator.Clone(), serviceProvider);
            }
            else if (navigator.Name == ELEMENT_BUILD_REFERENCES)
            {
                //deserialize the build references
                mBuildReferences.Deserialize(navigator.Clone(), serviceProvider);
            }
            else if (navigator.Name == ELEMENT_EXTERNAL)
            {
                // bool.Parse accepts the "True"/"False" text that bool.ToString wrote; any other
                // text throws FormatException, and a missing Value attribute makes it throw
                // ArgumentNullException.
                IsExternal = bool.Parse(SerializationHelper.GetAttributeValue(navigator, ATTRIB_VALUE));
            }
            else if (navigator.Name == ELEMENT_START_AT_RUNTIME)
            {
                StartAtRuntime = bool.Parse(SerializationHelper.GetAttributeValue(navigator, ATTRIB_VALUE));
            }
        } while (navigator.MoveToNext());
    }

    /// <summary>
    /// Writes one Dependency element per entry, for example &lt;Dependency ProjectId="…" Id="…"
    /// IsUsed="True"/&gt;; ProjectId is present only when it is not empty.
    /// </summary>
    private XmlElement SerializeDependencies(XmlDocument document )
    {
        //create empty dependencies element
        var dependenciesElement = document.CreateElement(ELEMENT_DEPENDENCIES);

        foreach (var dependency in Dependencies)
        {
            var dependencyElement = document.CreateElement(ELEMENT_DEPENDENCY);
            var idAttrib = document.CreateAttribute(ATTRIB_ID);
            idAttrib.Value = dependency.Id.ToString();
            if (!ComponentIdentity.IsNullOrEmpty(dependency.ProjectId))
            {
                var projIdAttrib = document.CreateAttribute(ATTRIB_PROJECT_ID);
                projIdAttrib.Value = dependency.ProjectId.ToString();
                dependencyElement.Attributes.Append(projIdAttrib);
            }
            var valueAttrib = document.CreateAttribute(ATTRIB_IS_USED);
            valueAttrib.Value = dependency.IsUsed.ToString();

            dependencyElement.Attributes.Append(idAttrib);
            dependencyElement.Attributes.Append(valueAttrib);

            dependenciesElement.AppendChild(dependencyElement);
        }

        return dependenciesElement;
    }

    private void DeserializeDependencies(XPathNavigator navigator)
    {
        // A load replaces the dependency list instead of adding to it, even when the element has
        // no children.
        mDependencies.Clear();
        if(!navigator.HasChildren)
        {
            return;
        }

        navigator.MoveToFirstChild();
        do
        {
            // Convert.ToBoolean returns false for a null string, so a missing IsUsed attribute
            // reads as false here, whereas Deserialize's flags would throw.
            var isUsed = Convert.ToBoolean(SerializationHelper.GetAttributeValue(navigator, ATTRIB_IS_USED));
            var projectId = SerializationHelper.GetAttributeValue(navigator, ATTRIB_PROJECT_ID);
            var id = SerializationHelper.GetAttributeValue(navigator, ATTRIB_ID);
            mDependencies.Add(new DesignComponentDependency(new ComponentIdentity(projectId, id), isUsed));
        } while (navigator.MoveToNext());
    }

    #endregion

    #region ICodeDomDataProvider Members

    private string mCodeDomData;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string CodeDomData { get => mCodeDomData; set => mCodeDomData = value; }

    public string SerializeCodeDomData()
    {
        var xmlDoc = new XmlDocument();
        // The instance must have been built with a service provider, or Serialize throws
        // ArgumentNullException, and that provider must also supply an IDesignComponent.
        var xmlElement = Serialize(xmlDoc, GetType().Name, mServiceProvider);
        return xmlElement.OuterXml;
    }

    #endregion
}

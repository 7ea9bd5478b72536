/*
 * Keeps a collection of assembly references: it builds items from assembly display names, orders
 * framework assemblies first and decides which references are written under the "Assembly" XML
 * tag. The type resolution service is fetched from the service provider on first use and cached;
 * item descriptions and serialization both use it to resolve assemblies. When
 * mTypeResolutionFreeSerialization is set, serialization writes the stored names without resolving
 * any assembly. Lookups scan the list and match on simple name only, so Add never holds two
 * entries that differ only in version.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel.Design;

using RaltaRix.Serialization;

namespace RaltaRix.TypeManagement
{
	public class AssemblyReferenceCollection : ReferenceCollection<IAssemblyReference>, IAssemblyReferences, ICustomSerialization
	{
        #region //*-- Members --*//

        /// <summary>
        /// Filled on the first successful GetTypeResolutionService call and reused afterwards.
        /// </summary>
        private IExtendedTypeResolutionService mTypeResolutionService;
        /// <summary>
        /// When true, CanSerializeReference skips the resolvability check and GetSerializeValue
        /// writes the stored full name; a derived class sets it.
        /// </summary>
        protected bool mTypeResolutionFreeSerialization;

        #endregion //*-- Members --*//

        #region //*-- Constants --*//
        
        private const string ASSEMBLY_REFERENCE_TAG_NAME = "Assembly";

        #endregion //*-- Constants --*//

        public AssemblyReferenceCollection(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        #region //*-- Protected methods --*//

        /// <summary>
        /// Throws ServiceNotAvailableException if the provider has no such service; a failure is
        /// not cached, so every later call asks the provider again.
        /// </summary>
        protected IExtendedTypeResolutionService GetTypeResolutionService()
        {
            if (null == mTypeResolutionService)
            {
                mTypeResolutionService = mServiceProvider.GetService(
                    typeof(IExtendedTypeResolutionService)) as IExtendedTypeResolutionService;
                if (null == mTypeResolutionService)
                {
                    throw new ServiceNotAvailableException(typeof(IExtendedTypeResolutionService));
                }
            }
            return mTypeResolutionService;
        }

        /// <summary>
        /// The name is parsed as an assembly display name, and the item gets the resolution service
        /// so that it can read the product and runtime version; the serviceProvider argument is not
        /// used.
        /// </summary>
        protected override IAssemblyReference CreateReference(string name, IServiceProvider serviceProvider)
        {
            return new AssemblyReferenceItem(new AssemblyName(name), GetTypeResolutionService());
        }

        #region IComparer<IAssemblyReference> Members

        /// <summary>
        /// Framework assemblies sort before all others, e.g. a framework assembly against
        /// "Acme.Core" gives -1. Two of the same kind are ordered by culture-sensitive
        /// string.Compare of their names.
        /// </summary>
        public override int Compare(IAssemblyReference x, IAssemblyReference y)
        {
            bool xdefault = Utils.RuntimeHelper.IsFrameworkAssembly(x.AssemblyName);
            bool ydefault = Utils.RuntimeHelper.IsFrameworkAssembly(y.AssemblyName);

            if (xdefault && ydefault || (!xdefault && !ydefault))
            {
                return string.Compare(x.Name, y.Name);
            }
            else if (xdefault)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        #endregion

        protected override string XmlTagName
        {
            get { return ASSEMBLY_REFERENCE_TAG_NAME; }
        }

        /// <summary>
        /// When names must be resolved, a reference is left out if its assembly cannot be found or
        /// has an empty Location, as an assembly loaded from memory does.
        /// </summary>
        protected override bool CanSerializeReference(IAssemblyReference reference, IServiceProvider serviceProvider)
        {
            if (!mTypeResolutionFreeSerialization)
            {
                // can't serialize if we cannot obtain the assembly
                Assembly assembly = GetTypeResolutionService().GetAssembly(reference.AssemblyName);
                if (null == assembly || string.IsNullOrEmpty(assembly.Location))
                {
                    return false;
                }
            }
            return base.CanSerializeReference(reference, serviceProvider);
        }

        /// <summary>
        /// The resolving path writes the resolved assembly's full name, which can differ from the
        /// stored one, e.g. a stored "System.Xml" comes out with version, culture and key token. It
        /// does not check for null and relies on CanSerializeReference having accepted the
        /// reference.
        /// </summary>
        protected override string GetSerializeValue(IAssemblyReference reference, IServiceProvider serviceProvider)
        {
            if (mTypeResolutionFreeSerialization)
            {                
                return reference.AssemblyName.FullName;
            }
            else
            {
                Assembly assembly = GetTypeResolutionService().GetAssembly(reference.AssemblyName);
                AssemblyName assemblyName = assembly.GetName();
                return assemblyName.FullName;
            }
        }

        protected override void DeserializeReference(IAssemblyReference reference, System.Xml.XPath.XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            base.DeserializeReference(reference, navigator, serviceProvider);
        }

        /// <summary>
        /// An item's identity is its full assembly name: Equals and GetHashCode both use FullName.
        /// </summary>
        class AssemblyReferenceItem : ReferenceItem, IAssemblyReference
        {
            private AssemblyName mAssemblyName;
            /// <summary>
            /// 0 marks a hash not yet computed; a full name whose hash is 0 is simply computed
            /// again on each call.
            /// </summary>
            private int mAssemblyNameHashCode = 0;
            private string mDescription = string.Empty;
            private string mRuntimeVersion = string.Empty;

            /// <summary>
            /// The base constructor argument reads assemblyName.Name first, so a null assemblyName
            /// fails with NullReferenceException before the check below.
            /// </summary>
            public AssemblyReferenceItem(AssemblyName assemblyName, ITypeResolutionService typeResolutionService)
                : base(assemblyName.Name)
            {
                if (null == assemblyName)
                {
                    throw new ArgumentNullException("assemblyName");
                }
                mAssemblyName = assemblyName;
                if (null != typeResolutionService)
                {
                    // try and obtain the desscription from the assembly product value
                    Assembly assembly = typeResolutionService.GetAssembly(mAssemblyName, false);
                    if (null != assembly)
                    {
                        mDescription = RaltaRix.Utils.RuntimeHelper.GetAssemblyAttributeValue(
                            assembly, typeof(AssemblyProductAttribute));
                        mRuntimeVersion = assembly.ImageRuntimeVersion;
                    }
                }
            }

            #region ISupportEquals Members

            /// <summary>
            /// Any IAssemblyReference with the same full name counts as equal, whatever class it
            /// is.
            /// </summary>
            public override bool Equals(object obj)
            {
                IAssemblyReference reference = obj as IAssemblyReference;
                if (null == reference)
                {
                    return false;
                }
                return mAssemblyName.FullName == reference.AssemblyName.FullName;
            }

            #endregion

            #region ISupportGetHashCode Members

            public override int GetHashCode()
            {
                if (mAssemblyNameHashCode == 0)
                {
                    mAssemblyNameHashCode = mAssemblyName.FullName.GetHashCode();
                }
                return mAssemblyNameHashCode;
            }

            #endregion

            #region IAssemblyReference Members

            public AssemblyName AssemblyName
            {
                get { return mAssemblyName; }
            }

            public string Description
            {
                get { return mDescription; }
            }

            /// <summary>
            /// A name with no version part, such as "MyLib", gives an empty string.
            /// </summary>
            public string Version
            {
                get
                {
                    if (null == mAssemblyName)
                    {
                        throw new ApplicationException("AssemblyName is empty.");
                    }
                    if (null == mAssemblyName.Version)
                    {
                        return string.Empty;
                    }
                    return mAssemblyName.Version.ToString();
                }
            }

            public string RuntimeVersion
            {
                get
                {
                    return mRuntimeVersion;
                }
            }

            #endregion
        }

        #endregion

        #region //*-- IAssemblyReferenceList --*//

        /// <summary>
        /// Linear scan returning the first item whose simple name matches exactly (case-sensitive),
        /// or null; an empty name throws ArgumentNullException as well.
        /// </summary>
        public IAssemblyReference this[string assemblyName]
        {
            get
            {
                if (string.IsNullOrEmpty(assemblyName))
                {
                    throw new ArgumentNullException("assemblyName");
                }
                foreach (IAssemblyReference assembly in mReferences)
                {
                    if (assembly.AssemblyName.Name == assemblyName)
                    {
                        return assembly;
                    }
                }
                return null;
            }
        }

        public IAssemblyReference this[AssemblyName assemblyName]
        {
            get
            {
                if (null == assemblyName)
                {
                    throw new ArgumentNullException("assemblyName");
                }
                return this[assemblyName.Name];
            }
        }

        /// <summary>
        /// If an item with the same simple name exists it is returned unchanged, even when its
        /// version differs; otherwise a new item is built from the full name and stored.
        /// </summary>
        public IAssemblyReference Add(AssemblyName assemblyName)
        {
            IAssemblyReference assembly = this[assemblyName];
            if (null == assembly)
            {
                assembly = CreateReference(assemblyName.FullName, mServiceProvider);
                Add(assembly);                
            }
            return assembly;
        }

        /// <summary>
        /// Returns false when no item has this simple name.
        /// </summary>
        public bool Remove(AssemblyName assemblyName)
        {
            IAssemblyReference assembly = this[assemblyName];
            if (null == assembly)
            {
                return false;
            }
            return Remove(assembly);
        }

        public bool Contains(AssemblyName assemblyName)
        {
            IAssemblyReference assembly = this[assemblyName];
            if (null == assembly)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion
    }
}

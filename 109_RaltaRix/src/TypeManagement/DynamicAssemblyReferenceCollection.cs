/*
 * Extends the assembly reference collection with items that carry type names and ids; each id
 * records a user of the reference, and removing the last id removes the item. Serialization always
 * runs without resolving types: it writes the stored name, a semicolon-joined Type attribute and
 * an Ids list of Id elements, and deserialization reads these back before calling the base. Add
 * puts an item in the collection or records an id and type on an item already there; Update only
 * records; Remove drops ids and drops the item once none remain. Items compare by full name, while
 * lookups match on simple name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using RaltaRix.Serialization;

namespace RaltaRix.TypeManagement
{
    public class DynamicAssemblyReferenceCollection : AssemblyReferenceCollection, IDynamicAssemblyReferences
	{
        #region //*-- Constants --*//

        private const string TYPE_ATTRIBUTE = "Type";
        private const string IDS_TAG = "Ids";
        private const string ID_TAG = "Id";
        /// <summary>
        /// Joins the type names in the Type attribute, e.g. "A.X;B.Y".
        /// </summary>
        private const char TYPE_SEP = ';';

        #endregion //*-- Constants --*//

        #region //*-- Constructor --*//

        public DynamicAssemblyReferenceCollection(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            // Stored names are written as they are, so referenced assemblies never need to be
            // loadable to be saved.
            mTypeResolutionFreeSerialization = true;
        }
        #endregion

        #region //*-- Overridden methods --*//

        /// <summary>
        /// These items get no resolution service; their description, version and runtime version
        /// are always empty.
        /// </summary>
        protected override IAssemblyReference CreateReference(string name, IServiceProvider serviceProvider)
        {
            return new DynamicAssemblyReferenceItem(new AssemblyName(name));
        }

        protected override void SerializeReference(IAssemblyReference reference, XmlElement assemblyElement,
                                                   XmlDocument document, IServiceProvider serviceProvider)
        {
            // The base writes the element first; items not created by this class get only that
            // base output.
            base.SerializeReference(reference, assemblyElement, document, serviceProvider);
            DynamicAssemblyReferenceItem dp = reference as DynamicAssemblyReferenceItem;
            if (dp == null)
            {
                return;
            }
            if (dp.TypeNames.Count > 0)
            {
                // The attribute is left out when there are no type names, and on reading, a
                // missing attribute leaves the list empty.
                SerializationHelper.AddAttribute(assemblyElement, TYPE_ATTRIBUTE, dp.TypeNamesToString());
            }
            if (dp.Ids.Count > 0)
            {
                var idsElement = document.CreateElement(IDS_TAG);
                assemblyElement.AppendChild(idsElement);
                foreach (string id in dp.Ids)
                {
                    var idElement = document.CreateElement(ID_TAG);
                    // Each id is written as the value attribute of its own Id element under one
                    // Ids element.
                    SerializationHelper.AddAttribute(idElement, VALUE_ATTRIBUTE, id);
                    idsElement.AppendChild(idElement);
                }
            }
        }

        protected override void DeserializeReference(IAssemblyReference reference, XPathNavigator navigator,
                                                     IServiceProvider serviceProvider)
        {
            DynamicAssemblyReferenceItem dp = reference as DynamicAssemblyReferenceItem;
            if (dp == null)
            {
                return;
            }
            // Type names are appended, not replaced, and are not checked for duplicates; Split
            // keeps empty entries, so "A;;B" adds an empty name.
            string typeAttrValue = SerializationHelper.GetAttributeValue(navigator, TYPE_ATTRIBUTE, null);
            if (!string.IsNullOrEmpty(typeAttrValue))
            {
                var names = typeAttrValue.Split(TYPE_SEP);
                foreach (string name in names)
                {
                    dp.TypeNames.Add(name);
                }
            }
            // Unlike the type names, ids are cleared and refilled, and empty or repeated values
            // are skipped.
            dp.Ids.Clear();
            XPathNavigator[] idNavigators = SerializationHelper.SelectNavigators(navigator, "Ids/Id");
            if (idNavigators != null)
            {
                foreach (XPathNavigator idNavigator in idNavigators)
                {
                    string value = SerializationHelper.GetAttributeValue(idNavigator, VALUE_ATTRIBUTE, null);
                    if (!string.IsNullOrEmpty(value) && !dp.Ids.Contains(value))
                    {
                        dp.Ids.Add(value);
                    }
                }
            }
            // The base reads its part last, after the type names and ids are in place.
            base.DeserializeReference(reference, navigator, serviceProvider);
        }

        class DynamicAssemblyReferenceItem : ReferenceItem, IDynamicAssemblyReference
        {
            private AssemblyName mAssemblyName;
            private int mAssemblyNameHashCode = 0;
            private List<string> mTypeNames;
            private List<string> mIds;

            public DynamicAssemblyReferenceItem(AssemblyName assemblyName)
                : base(assemblyName.Name)
            {
                if (null == assemblyName)
                {
                    throw new ArgumentNullException("assemblyName");
                }
                mAssemblyName = assemblyName;
            }

            #region ISupportEquals Members

            /// <summary>
            /// An object that is not an IDynamicAssemblyReference is never equal, even with the
            /// same full name.
            /// </summary>
            public override bool Equals(object obj)
            {
                IDynamicAssemblyReference reference = obj as IDynamicAssemblyReference;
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

            #region IDynamicAssemblyReference Members

            public AssemblyName AssemblyName
            {
                get { return mAssemblyName; }
            }

            public string Description
            {
                get { return string.Empty; }
            }

            public string Version
            {
                get { return string.Empty; }
            }

            public string RuntimeVersion
            {
                get { return string.Empty; }
            }

            /// <summary>
            /// Created on first access, so the list is never null for callers.
            /// </summary>
            public List<string> TypeNames
            {
                get
                {
                    if (mTypeNames == null)
                    {
                        mTypeNames = new List<string>();
                    }
                    return mTypeNames;
                }
                
            }

            public List<string> Ids
            {
                get
                {
                    if (mIds == null)
                    {
                        mIds = new List<string>();
                    }
                    return mIds;
                }
            }

            /// <summary>
            /// Example: ["A.X", "B.Y"] gives "A.X;B.Y"; a single name gets no separator and an
            /// empty list gives an empty string.
            /// </summary>
            public string TypeNamesToString()
            {
                if (TypeNames.Count == 0)
                {
                    return string.Empty;
                }
                var sb = new StringBuilder();
                for (int i = 0; i < TypeNames.Count; i++)
                {
                    sb.Append(TypeNames[i]);
                    if (i != TypeNames.Count - 1)
                    {
                        sb.Append(TYPE_SEP);
                    }
                }
                return sb.ToString();
            }

            #endregion
        }

        #endregion

        #region IDynamicAssemblyReferences Members

        /// <summary>
        /// Hides the base indexer; the result is null when no item matches the simple name or the
        /// match is not a dynamic reference.
        /// </summary>
        public new IDynamicAssemblyReference this[AssemblyName assemblyName]
        {
            get { return base[assemblyName] as IDynamicAssemblyReference; }
        }

        /// <summary>
        /// Add(assemblyName) returns the stored item with that simple name or a new one, so the
        /// overload below normally takes its recording path.
        /// </summary>
        public IDynamicAssemblyReference Add(AssemblyName assemblyName, string id, string typeName)
        {
            var rf = Add(assemblyName) as DynamicAssemblyReferenceItem;
            if (null != rf)
            {
                Add(rf, id, typeName);
            }
            return rf;
        }

        public IDynamicAssemblyReference Add(IDynamicAssemblyReference item, string id, string typeName)
        {
            // An item not yet in the collection is only added: id and typeName are not recorded on
            // this path, and the result is whatever the simple-name lookup finds.
            if (!Contains(item))
            {
                Add((IAssemblyReference) item);
                return this[item.AssemblyName];
            }
            var rf = item as DynamicAssemblyReferenceItem;
            if (rf != null)
            {
                // Type names skip empty and duplicate values; ids skip null and duplicates, but an
                // empty id is accepted.
                if (!string.IsNullOrEmpty(typeName) && !rf.TypeNames.Contains(typeName))
                {
                    rf.TypeNames.Add(typeName);
                }
                if (id != null && !rf.Ids.Contains(id))
                {
                    rf.Ids.Add(id);
                }
                return rf;
            }
            // Items of other classes record nothing and give null.
            return null;
        }

        public bool Remove(AssemblyName assemblyName, string id)
        {
            IDynamicAssemblyReference reference = this[assemblyName];
            return (null != reference) && Remove(reference, id);
        }

        /// <summary>
        /// Counts users by id: with an id, that id is removed and the item goes only when its last
        /// id is gone. The result is true only if the item itself was removed. Example: Ids
        /// ["a","b"]; removing "a" gives false and leaves ["b"]; removing "b" then gives true and
        /// removes the item. With a null id, the item is removed only if it already has no ids.
        /// </summary>
        public bool Remove(IDynamicAssemblyReference item, string id)
        {
            if (item == null)
            {
                return false;
            }
            if (id != null)
            {
                if (Contains(item))
                {
                    if (item.Ids.Contains(id))
                    {
                        item.Ids.Remove(id);
                        if (item.Ids.Count == 0)
                        {
                            return Remove(item);
                        }
                    }
                }
            }
            else
            {
                if (item.Ids.Count == 0)
                {
                    return Remove(item);
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the item through Add(assemblyName) when missing, then records the id and type
        /// name on it.
        /// </summary>
        public void Update(AssemblyName assemblyName, string id, string typeName)
        {
            var rf = Add(assemblyName) as DynamicAssemblyReferenceItem;
            if (null != rf)
            {
                Update(rf, id, typeName);
            }
        }

        /// <summary>
        /// Items not in the collection are ignored; for a stored item the same duplicate and empty
        /// rules as Add apply.
        /// </summary>
        public void Update(IDynamicAssemblyReference item, string id, string typeName)
        {
            if (!Contains(item))
            {
                return;
            }
            var rf = item as DynamicAssemblyReferenceItem;
            if (rf != null)
            {
                if (!string.IsNullOrEmpty(typeName) && !rf.TypeNames.Contains(typeName))
                {
                    rf.TypeNames.Add(typeName);
                }
                if (id != null && !rf.Ids.Contains(id))
                {
                    rf.Ids.Add(id);
                }
            }
        }

        #endregion
    }
}

/*
 * Declares, with no state or method bodies, the contract every node of the component-based XML
 * tree must meet, so derived classes supply all behaviour. Because it extends Component, each node
 * can be sited in a container and appear on a design surface. The members cover navigation
 * (properties and out-parameter getters), changes keyed by child index or by an xpath, and xpath
 * queries. The adding and replacing members come in pairs: one takes raw markup as a string, the
 * other an existing XmlElementComponent. Nodes handed back are typed as XmlElementComponent or
 * XmlDocumentComponent rather than as raw XML nodes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls.XML {

    /// <summary>
    /// Represents the fundamental building blocks of a given XML tree.  Each node within an XML tree is, in
    /// fact, an extension of this class.
    /// </summary>
    public abstract class XmlNodeComponent : Component {

        /// <summary>
        /// The list is typed to XmlElementComponent, so only element children can be exposed
        /// through it. Browsable(false) keeps this and the other tree properties out of a property
        /// grid.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets all the child nodes of the node.")]
        public abstract IList<XmlElementComponent> ChildNodes { get; }

        /// <summary>
        /// Lets a caller test for children without going through the ChildNodes list.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets a value indicating whether this node as any child nodes.")]
        public abstract bool HasChildNodes { get; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets or sets the concatenated values of the node and all its child nodes.  Note that strongly typed documents do not support set operations.")]
        public abstract string InnerText { get; set; }

        /// <summary>
        /// InnerXml covers only the children's markup. OuterXml also includes the node's own markup
        /// and offers no setter.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets or sets the markup representing only the child nodes of this node.  Note that strongly typed documents do not support set operations.")]
        public abstract string InnerXml { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the local name of the node.")]
        public abstract string LocalName { get; }

        /// <summary>
        /// Together with Prefix and LocalName this follows XML qualified naming: for a node written
        /// as x:item, NodeName is x:item, Prefix is x and LocalName is item.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the qualified name of the node.")]
        public abstract string NodeName { get; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the markup representing this node and all its child nodes.")]
        public abstract string OuterXml { get; }

        /// <summary>
        /// Both this property and GetDocument reach the owning document. The property returns it
        /// directly, while the method reports through a bool and an out parameter.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the XmlDocumentComponent to which this node belongs.")]
        public abstract XmlDocumentComponent Document { get; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the namespace prefix of this node.")]
        public abstract string Prefix { get; }

        /// <summary>
        /// Each Get... method hands its result back through the out parameter and returns a bool
        /// alongside it. A caller can branch on that flag before using the element instead of
        /// testing the element for null.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the first child of the node.")]
        public abstract bool GetFirstChild(out XmlElementComponent element);

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the last child of the node.")]
        public abstract bool GetLastChild(out XmlElementComponent element);
    
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the node immediately following this node.")]
        public abstract bool GetNextSibling(out XmlElementComponent element);

        /// <summary>
        /// The parent comes back as XmlElementComponent, the same type as children and siblings, so
        /// the tree can be walked up, down and sideways with one variable type.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the parnet of this node (for nodes that can have parents).")]
        public abstract bool GetParentNode(out XmlElementComponent element);

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the XmlDocumentComponent to which this node belongs.")]
        public abstract bool GetDocument(out XmlDocumentComponent document);

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the element immediately preceding this node.")]
        public abstract bool GetPreviousSibling(out XmlElementComponent element);

        /// <summary>
        /// AppendChild and PrependChild return nothing, unlike Insert, InsertAfter, InsertBefore
        /// and Replace, which return a bool. A caller of these two has no flag to check.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Adds the specified node to the end of the list of child nodes of this node.")]
        public abstract void AppendChild(string xml);
     
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Adds the specified node to the end of the list of child nodes of this node.")]
        public abstract void AppendChild(XmlElementComponent element);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Gets the value of an attribute on the root element.")]
        public abstract string GetAttribute(string attribute);

        /// <summary>
        /// Insert positions the new child by index. InsertAfter and InsertBefore position it
        /// relative to a node found by an xpath. All of them return a bool the caller can inspect.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Inserts a child of the node at the given index.")]
        public abstract bool Insert(int index, string xml);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Inserts the specified node as a child of this node at the given index.")]
        public abstract bool Insert(int index, XmlElementComponent element);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Inserts an element after the node selected by the xpath.")]
        public abstract bool InsertAfter(string xpath, string xml);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Inserts an element after the node selected by the xpath.")]
        public abstract bool InsertAfter(string xpath, XmlElementComponent element);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Inserts an element before the node selected by the xpath.")]
        public abstract bool InsertBefore(string xpath, string xml);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Inserts an element before the node selected by the xpath.")]
        public abstract bool InsertBefore(string xpath, XmlElementComponent element);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Adds the specified node to the beginning of the list of child nodes for this node.")]
        public abstract void PrependChild(string xml);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Adds the specified node to the beginning of the list of child nodes for this node.")]
        public abstract void PrependChild(XmlElementComponent element);

        /// <summary>
        /// Remove is the only removal keyed by index and the only one that returns void.
        /// RemoveNodes and RemoveSingleNode find their targets by xpath and return a bool.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Removes the immediate child of the node at the given index, if applicable.  For elements which do not support indexing, the index value is ignored.")]
        public abstract void Remove(int index);

        /// <summary>
        /// RemoveNodes acts on every match of the xpath, whereas RemoveSingleNode acts on one. This
        /// mirrors the SelectNodes and SelectSingleNode pair.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Removes all nodes selected by the xpath.")]
        public abstract bool RemoveNodes(string xpath);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Removes the node selected by the xpath.")]
        public abstract bool RemoveSingleNode(string xpath);

        /// <summary>
        /// The new content is given either as markup or as an element component, matching the
        /// pairing used by the insertion members.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Replaces the node selected by the xpath with the given XML.")]
        public abstract bool Replace(string xpath, string xml);

        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Replaces the node selected by the xpath with the given XmlElementComponent content.")]
        public abstract bool Replace(string xpath, XmlElementComponent element);

        /// <summary>
        /// Returns the component directly instead of using the bool-and-out pattern of the Get...
        /// methods. How a non-matching xpath is signalled is therefore left to the implementation.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Selects the first element matching the xpath as an XmlElementComponent object.")]
        public abstract XmlElementComponent SelectSingleNode(string xpath);

        /// <summary>
        /// Returns the same IList&lt;XmlElementComponent&gt; type as ChildNodes, so query results
        /// and child lists can be handled by the same code.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.RaltaRixInternal)]
        [Category("XML")]
        [Description("Returns list of nodes as XmlElementComponent objects matching the xpath.")]
        public abstract IList<XmlElementComponent> SelectNodes(string xpath);
       
    }

}

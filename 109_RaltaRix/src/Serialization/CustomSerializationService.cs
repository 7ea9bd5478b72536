/*
 * Gives design-time code a side XML document for extra property data, and works in one of two
 * modes. The parameterless constructor sets up writing: each AddWritableNode call appends a
 * Property element carrying a sequential DesignId. The other constructor wraps an already-saved
 * document for reading. GetReadableNavigator indexes that document's Property elements by DesignId
 * on first use and returns the navigator stored for a given id. Because ids are assigned as
 * position plus one and read back from the same attribute and path, a DesignId written in one
 * session finds its data in the next.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using RaltaRix.Serialization.CodeDom;

namespace RaltaRix.Serialization;

public class CustomSerializationService : ICustomSerializationService
{
    #region Read-related fields

    /// <summary>
    /// These read fields stay null in write mode, and the index and lookup key are created only on
    /// the first GetReadableNavigator call.
    /// </summary>
    private XPathDocument mReadDesignDocument;
    private Hashtable mReadNavigatorFromId;
    private MutableInteger mReadInteger;

    #endregion

    #region Write-related fields

    private XmlDocument mWriteDesignDocument;
    private XmlNode mWriteRootNode;
    private ArrayList mWriteNodes = new(10);

    #endregion

    #region Static Xml Info

    private const string ROOT_TAG     = "RaltaRixDesignDocument";
    private const string COMP_TAG     = "Component";
    private const string PROPERTY_TAG = "Property";

    #endregion

    #region Constructors

    /// <summary>
    /// Write mode builds
    /// &lt;RaltaRixDesignDocument&gt;&lt;Component/&gt;&lt;/RaltaRixDesignDocument&gt;; every
    /// Property element goes under Component, the same path PROPERTY_XPATH reads.
    /// </summary>
    public CustomSerializationService()
    {
        mWriteDesignDocument = new XmlDocument();
        XmlNode root = mWriteDesignDocument.CreateElement(ROOT_TAG);
        mWriteDesignDocument.AppendChild(root);
        mWriteRootNode = mWriteDesignDocument.CreateElement(COMP_TAG);
        root.AppendChild(mWriteRootNode);
    }

    /// <summary>
    /// Read mode leaves the write fields null, so the write-side members assume an instance made by
    /// the parameterless constructor.
    /// </summary>
    public CustomSerializationService(XPathDocument designDocument)
    {
        mReadDesignDocument = designDocument;
    }

    #endregion

    #region Public Read-related methods

    /// <summary>
    /// Parses the readable design document for the navigator associated with
    /// the design id
    /// </summary>
    /// <param name="designId">Search for this design ID</param>
    /// <returns>Appropriate navigator or null depending on the arguments</returns>
    public XPathNavigator GetReadableNavigator(int designId)
    {
        if (mReadDesignDocument == null)
        {
            return null;
        }

        XPathNavigator retval;
        // The index is built once and reused by every later call.
        if (mReadNavigatorFromId == null)
        {
            mReadNavigatorFromId = new Hashtable(20);
            mReadInteger = new MutableInteger();

            var foundNavigators = SerializationHelper.SelectNavigators(mReadDesignDocument.CreateNavigator(), PROPERTY_XPATH);
            if (foundNavigators != null)
            {
                foreach (var navigator in foundNavigators)
                {
                    var attrValue = SerializationHelper.GetAttributeValue(navigator, "DesignId");
                    // Property elements without a DesignId or without children are not indexed, so
                    // looking up their id returns null.
                    if (attrValue != null && navigator.HasChildren)
                    {
                        navigator.MoveToFirstChild();
                        // Convert.ToInt32 throws on non-numeric ids; when two elements share an
                        // id, the later one replaces the earlier entry.
                        MutableInteger designNumber = new(Convert.ToInt32(attrValue));
                        //the navigator is kept on the first child of the 'Property' element with this DesignId
                        var returnNav = navigator.Clone();
                        mReadNavigatorFromId[designNumber] = returnNav;
                    }
                }
            }
        }

        // One key object is reused for every lookup to avoid allocating a new one; for example,
        // designId 3 sets Value to 3, which hashes like 3 and equals the stored MutableInteger(3).
        mReadInteger.Value = designId;
        retval = mReadNavigatorFromId[mReadInteger] as XPathNavigator;

        return retval;
    }

    /// <summary>
    /// Helper class for GetReadableNavigator
    /// </summary>
    private class MutableInteger
    {
        //fields
        private int mValue;

        //constructors
        public MutableInteger()
        {
        }

        public MutableInteger(int value)
        {
            mValue = value;
        }

        //properties
        public int Value
        {
            get => mValue;
            set => mValue = value;
        }

        //let's override these methods since we're using this class
        //in a hashtable - if we don't do so, we'll have to wrap and 
        //box the ints in the hashtable with real ints - kinda slow..
        public override string ToString()
        {
            return mValue.ToString();
        }

        public override int GetHashCode()
        {
            return mValue.GetHashCode();
        }

        /// <summary>
        /// A boxed int with the same value also counts as equal, matching GetHashCode, which
        /// returns the int's own hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MutableInteger mi)
            {
                return mValue == mi.Value;
            }
            if (obj is int i)
            {
                return mValue == i;
            }
            return false;
        }
    }

    #endregion

    #region Public Write-related methods

    /// <summary>
    /// The xml design document that we want user types to write to.
    /// </summary>
    public XmlDocument WritableDesignDocument => mWriteDesignDocument;

    /// <summary>
    /// Checks to see if any data is present to write to the design document.
    /// </summary>
    public bool WritableDataPresent =>  mWriteRootNode.ChildNodes.Count > 0;

    /// <summary>
    /// The last  'Property' XML element that was added to the writableDesignDocument
    /// in a IDynamicPropData.Write call.
    /// </summary>
    /// <value>XmlNode object</value>
    public XmlNode LastWritableNode
    {
        get
        {
            // Nodes are only ever appended, so the last entry is the most recent AddWritableNode
            // result; the value is null before any node is added.
            int count = mWriteNodes.Count;
            if (count > 0)
            {
                return (mWriteNodes[count - 1] as XmlNode);
            }
            return null;
        }
    }

    /// <summary>
    /// Creates a new XmlElement in our new design document
    /// to represent additional serialization data for the property
    /// that we're serializing at the moment.
    /// </summary>
    /// <returns>XmlNode reference to the node that was added to the
    /// writableDesignDocument, in the same way that LastWritableNode
    /// would return</returns>
    public XmlNode AddWritableNode()
    {
        XmlNode returnNode = mWriteDesignDocument.CreateElement(PROPERTY_TAG);
        var xmlAttribute = mWriteDesignDocument.CreateAttribute("DesignId");
        // Ids start at 1: the first node gets "1" and the second "2", which always equals the
        // position in mWriteNodes plus one.
        xmlAttribute.Value = (mWriteNodes.Count + 1).ToString();
        returnNode.Attributes.Append(xmlAttribute);
        mWriteRootNode.AppendChild(returnNode);
        mWriteNodes.Add(returnNode);
        return returnNode;
    }

    /// <summary>
    /// Returns the ID of the given node as assigned by AddWritableNode,
    /// or 0 if the node was not added that way.
    /// </summary>
    /// <param name="node">the node to get the id of</param>
    /// <returns>the id of the given node.</returns>
    public int GetWritableNodeId(XmlNode node)
    {
        if (node == null)
        {
            throw new ArgumentNullException(nameof(node));
        }
        // IndexOf gives -1 for a node not created by AddWritableNode, so the result is 0;
        // otherwise it matches the DesignId attribute written above.
        var indexOf = mWriteNodes.IndexOf(node);
        return (indexOf + 1);
    }

    #endregion

    #region XPath Strings

    /// <summary>
    /// Must match the layout built by the write constructor and AddWritableNode,
    /// ROOT_TAG/COMP_TAG/PROPERTY_TAG, or saved data will not be found on load.
    /// </summary>
    private string PROPERTY_XPATH = "/RaltaRixDesignDocument/Component/Property";

    #endregion
}

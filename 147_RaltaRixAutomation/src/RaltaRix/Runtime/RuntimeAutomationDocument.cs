/*
 * Builds the runtime form of an automation from serialized XML: connectable components and the
 * links between them, keyed by part id in one shared table. Deserialize only captures the Objects
 * and Links sections. The real work runs later in OnDeserializationComplete, which needs a sender
 * that supplies a component index service. All objects are resolved first, because each link looks
 * up its From and To parts in the same table; each built link is then registered with both of its
 * hosts. Invalid links are reported and skipped one at a time, while other exceptions propagate
 * out of the pass, and the document cannot be written back to XML.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Services;
using RaltaRix.Diagnostics;

namespace RaltaRix.Runtime
{
    public class RuntimeAutomationDocument : IAutomationDocument, ICustomSerialization, IDisposable
    {
        #region Constructors
        public RuntimeAutomationDocument(IDesignComponent owner)
        {
            mOwner = owner;
            // Keys are boxed int part ids shared by connectables and links, so a link may not
            // reuse a connectable's part id; 10 is only the initial capacity.
            mObjects = new Hashtable(10);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Disposable Pattern

        /// <summary>
        /// Only the managed references are dropped, so after disposal Objects and the parse methods
        /// would dereference a null table. mDisposed is set on every call, and a repeated call does
        /// nothing else.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                if (disposing)
                {
                    // free the managed references
                    mOwner = null;
                    mObjects = null;
                    mComponentIndexService = null;
                }
            }
            mDisposed = true;
        }

        #endregion

        #region IAutomationDocument Members

        public Array Objects
        {
            get
            {
                // Returns a fresh array of the table's values, with connectables and links mixed,
                // in the Hashtable's own enumeration order; changing the array does not change the
                // document.
                object[] objectArray = new object[mObjects.Count];

                mObjects.Values.CopyTo(objectArray, 0);

                return objectArray;
            }
        }
        #endregion

        /// <summary>
        /// Resolves one Objects child to a live component and stores it under its part id. A
        /// missing ConnectableUniqueId element gives the empty identity, and a missing PartID
        /// element gives -1. Requires mComponentIndexService, which is set only while
        /// OnDeserializationComplete runs.
        /// </summary>
        private void ParseConnectionBlockXmlElement(XPathNavigator navigator)
        {
            ComponentIdentity idValue;
            int partID;


            XPathNavigator tempNavigator= SerializationHelper.SelectSingleNavigator(navigator, "ConnectableUniqueId");
            if (tempNavigator != null)
            {
                idValue = new ComponentIdentity(SerializationHelper.GetAttributeValue(tempNavigator, "Value", null));
            }
            else
            {
                idValue = ComponentIdentity.Empty;
            }

            tempNavigator = SerializationHelper.SelectSingleNavigator(navigator, "PartID");
            if (tempNavigator != null)
            {
                partID = Convert.ToInt32(SerializationHelper.GetAttributeValue(tempNavigator, "Value", null));
            }
            else
            {
                partID = -1;
            }

            // The cast throws InvalidCastException if the indexed instance is not an
            // IConnectableHost.
            IConnectableHost connectable = (IConnectableHost)mComponentIndexService.GetInstance(idValue);
            if (connectable == null)
            {
                // When the plain id is not indexed, it is retried qualified by the formatted owner
                // id: owner id 'Auto1' and stored id 'Block2' give 'Auto1\Block2'.
                ComponentIdentity componentId = ExtendedProperty.GetUniqueId(mOwner);

                idValue = new ComponentIdentity(string.Format("{0}\\{1}", componentId, idValue));
                connectable = (IConnectableHost)mComponentIndexService.GetInstance(idValue);
            }

            if (connectable != null)
            {
                // A duplicate part id raises ApplicationException, not InvalidLinkException, so it
                // propagates out of OnDeserializationComplete.
                if (mObjects.ContainsKey(partID))
                {
                    throw new ApplicationException("Cannot add connectable.  An object with PartId: " + partID.ToString() + " already exists.");
                }

                mObjects[partID] = connectable;
            }
            else
            {
                // The reported id is the owner-qualified one from the second lookup.
                string message = string.Format("Cannot find matching connectable parsing runtime automation document.  Automation: '{0}'", mOwner.Site.Name);
                throw new CannotResolveComponentIdException(idValue, message);
            }
        }


        /// <summary>
        /// Builds one link from a Links child and registers it. The element name
        /// 'DecisionEventLink' selects a decision link, whose From carries ParentMemberName and
        /// DecisionValue. Any other name gives a plain link, whose From carries MemberComponentId,
        /// PortName and PortType. From and To must both name part ids already in mObjects, so every
        /// object has to be parsed before any link.
        /// </summary>
        private void ParseRuntimeLinkXmlElement(XPathNavigator navigator)
        {
            int partId = -1;
            IConnectableHost source;
            ComponentIdentity routineUniqueIdSource= ComponentIdentity.Empty;
  
            ComponentIdentity routineUniqueIdTarget = ComponentIdentity.Empty;
            MemberTypes sourceMemberType = MemberTypes.Property;
            MemberTypes targetMemberType;
            string sourcePortName = string.Empty;
            string targetPortName;
            bool sensitive = false;
            bool isAsync = false;
            string logBeforeExecution = string.Empty;
            string logAfterExecution = string.Empty;
            string temp;
            IConnectableHost target;
            bool isDecisionLink = (navigator.Name == "DecisionEventLink");
            temp = SerializationHelper.GetAttributeValue(navigator, "PartID", null);
            // Until the link's own PartID is read, messages report the initial -1 as LinkPartID.
            if (temp == null) throw new InvalidLinkException("Link element does not have PartId attribute." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId));
            // XmlConvert.ToInt32 here, and Convert.ToBoolean and Enum.Parse below, throw
            // FormatException or ArgumentException on bad text. Those are not
            // InvalidLinkException, so they end the whole pass instead of skipping this link.
            partId = XmlConvert.ToInt32(temp);
            temp = SerializationHelper.GetAttributeValue(navigator, "Sensitive", null);
            if (temp != null)  sensitive = Convert.ToBoolean(temp);
            temp = SerializationHelper.GetAttributeValue(navigator, "Asynchronous", null);
            if (temp != null) isAsync  = Convert.ToBoolean(temp);
            temp = SerializationHelper.GetAttributeValue(navigator, "LogBeforeExecution", null);
            // The log texts stay empty when their attributes are absent.
            if (temp != null)  logBeforeExecution = temp;
            temp = SerializationHelper.GetAttributeValue(navigator, "LogAfterExecution", null);
            if (temp != null) logAfterExecution = temp;
            XPathNavigator from_current = SerializationHelper.SelectSingleNavigator(navigator, "From");
            if (from_current == null)
                throw new InvalidLinkException("Xml does not contain From element." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId), partId);
            temp = SerializationHelper.GetAttributeValue(from_current, "PartID", null);
            if (temp == null)
                throw new InvalidLinkException("From element does not have PartId attribute." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId), partId);
            int sourcePartId = XmlConvert.ToInt32(temp);
            // The Hashtable indexer yields null for an unknown key, and that case is turned into
            // an InvalidLinkException just below.
            object sourceObject = mObjects[sourcePartId];
            if (sourceObject == null)
                throw new InvalidLinkException("Could not find reference for source connectable." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId), partId);
            if (!(sourceObject is IConnectableHost))
                throw new InvalidLinkException("Source connectable does not implement IConnectableHost." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId), partId);
            source = (IConnectableHost) sourceObject;
            string targetProcName = string.Empty;
            string decisionValue = string.Empty;
            if (isDecisionLink)
            {
                temp = SerializationHelper.GetAttributeValue(from_current, "ParentMemberName", null);
                if (temp == null)
                    throw new InvalidLinkException("From element does not have ParentMemberName attribute." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId), partId);
                targetProcName = temp;
                temp = SerializationHelper.GetAttributeValue(from_current, "DecisionValue", null);
                if (temp == null)
                    throw new InvalidLinkException("From element does not have DecisionValue attribute." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", targetProcName, partId), partId);
                decisionValue = temp;
            }
            else
            {
                temp = SerializationHelper.GetAttributeValue(from_current, "MemberComponentId", null);
                if (temp == null)
                    throw new InvalidLinkException("From element does not have MemberComponentId attribute." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId), partId);
                routineUniqueIdSource = new ComponentIdentity(temp);
                sourcePortName = SerializationHelper.GetAttributeValue(from_current, "PortName", null);
                // A port name that is present but blank is rejected in the same way as a missing
                // one.
                if (string.IsNullOrWhiteSpace(sourcePortName))
                    throw new InvalidLinkException("From element does not have PortName attribute." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", "Unknown", partId), partId);
                temp = SerializationHelper.GetAttributeValue(from_current, "PortType", null);
                if (temp == null)
                    throw new InvalidLinkException("From element does not have PortType attribute." + string.Format(ERROR_DETAILS, mOwner.Name, "UnknownInstance", sourcePortName, partId), partId);
                // Enum.Parse is case-sensitive here, so PortType must match a MemberTypes name
                // such as 'Property' or 'Method' exactly, or else be a numeric value.
                sourceMemberType = (MemberTypes) Enum.Parse(typeof (MemberTypes), temp);
            }
            XPathNavigator to_current = SerializationHelper.SelectSingleNavigator(navigator, "To");
            if (to_current == null)
                throw new InvalidLinkException("Link does not have To element." + string.Format(ERROR_DETAILS, mOwner.Name, source.InstanceName, "Unknown", partId), partId);
            temp = SerializationHelper.GetAttributeValue(to_current, "PartID", null);
            if (temp == null)
                throw new InvalidLinkException("To element does not have PartId attribute." + string.Format(ERROR_DETAILS, mOwner.Name, source.InstanceName, "Unknown", partId), partId);
            int targetPartId = XmlConvert.ToInt32(temp);
            object targetObject = mObjects[targetPartId];
            // These throw InvalidLinkException, so the link is reported and skipped per link.
            if (targetObject == null)
                throw new InvalidLinkException("Could not find reference for target connectable.  PartId = " + targetPartId.ToString() + string.Format(ERROR_DETAILS, mOwner.Name, source.InstanceName, "Unknown", partId), partId);
            if (!(targetObject is IConnectableHost))
                throw new InvalidLinkException("Target connectable does not implement IConnectableHost.  PartId = " + targetPartId.ToString() + string.Format(ERROR_DETAILS, mOwner.Name, source.InstanceName, "Unknown", partId), partId);
            target = (IConnectableHost) targetObject;
            temp = SerializationHelper.GetAttributeValue(to_current, "MemberComponentId", null);
            if (temp == null)
                throw new InvalidLinkException("To element does not have MemberComponentId attribute." + string.Format(ERROR_DETAILS, mOwner.Name, source.InstanceName, "Unknown", partId), partId);
            routineUniqueIdTarget = new ComponentIdentity(temp);
            targetPortName = SerializationHelper.GetAttributeValue(to_current, "PortName", null);
            if (string.IsNullOrWhiteSpace(targetPortName))
                throw new InvalidLinkException("To element does not have PortName attribute." + string.Format(ERROR_DETAILS, mOwner.Name, source.InstanceName, "Unknown", partId), partId);
            temp = SerializationHelper.GetAttributeValue(to_current, "PortType", null);
            if (temp == null)
                throw new InvalidLinkException("To element does not have PortType attribute." + string.Format(ERROR_DETAILS, mOwner.Name, source.InstanceName, targetPortName, partId), partId);
            targetMemberType = (MemberTypes) Enum.Parse(typeof (MemberTypes), temp);
            RuntimeLink runtimeLink = null;
            if (isDecisionLink)
            {
                // A decision link has no source member identity or port type, so it passes the
                // empty identity and Property, and puts the parent member name where a plain link
                // passes its source port name. The owner must be an Automator, or this cast throws
                // InvalidCastException.
                runtimeLink = new RuntimeDecisionLink((Automator) mOwner, partId, source, ComponentIdentity.Empty, MemberTypes.Property, targetProcName, target, routineUniqueIdTarget, targetMemberType, targetPortName, sensitive, isAsync, logBeforeExecution, logAfterExecution, decisionValue);
            }
            else
            {
                runtimeLink = new RuntimeLink((Automator) mOwner, partId, source, routineUniqueIdSource, sourceMemberType, sourcePortName, target, routineUniqueIdTarget, targetMemberType, targetPortName, sensitive, isAsync, logBeforeExecution, logAfterExecution);
            }
            // The check runs after the link object is built. A part id already used by a
            // connectable or by an earlier link raises ApplicationException, which escapes the
            // per-link catch.
            if (mObjects.ContainsKey(partId))
                throw new ApplicationException("Cannot add link.  An object with PartId: " + partId.ToString() + " already exists.");
            mObjects[partId] = runtimeLink;

            // The link is added to the RuntimeLinks lists at both ends, so each host holds the
            // links where it is the source and the links where it is the target.
            if(null!=source)
                source.RuntimeLinks.Add(runtimeLink);
            if(null!=target)
                target.RuntimeLinks.Add(runtimeLink);
        }



        public IAutomator Automator
        {
            get
            {
                // Null when the owner does not implement IAutomator.
                return mOwner as IAutomator;
            }
        }

        #region ICustomSerialization Members

        /// <summary>
        /// Runtime automation documents cannot be serialized.
        /// </summary>
        public XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            throw new NotImplementedException("RuntimeAutomationDocuments do not Serialize");
        }

        /// <summary>
        /// Captures the Objects and Links sections; they are resolved in OnDeserializationComplete
        /// </summary>
        /// <param name="navigator">XPathNavigator. cannot be null (Nothing in vb.net)</param>
        public void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            // A null navigator raises NullReferenceException, not ArgumentNullException.
            if(navigator == null)
                throw new NullReferenceException("navigator");

            // Sections are captured only while neither navigator is held, so repeat calls before
            // OnDeserializationComplete keep the first capture; a missing section leaves its
            // navigator null.
            if(mObjectsNavigator == null && mLinksNavigator == null)
            {
                // The '//' paths are descendant searches, so the first Objects and Links elements
                // anywhere in the navigator's document are taken, not only direct children.
                mObjectsNavigator = SerializationHelper.SelectSingleNavigator(navigator, "//Objects");
                mLinksNavigator = SerializationHelper.SelectSingleNavigator(navigator, "//Links");
            }

        }


        #endregion

        #region IDeserializationCallback Members
        /// <summary>
        /// Does nothing; all resolution happens in OnDeserializationComplete.
        /// </summary>
        public void OnDeserialization(object sender)
        {

        }

        /// <summary>
        /// Appended to link error messages. The placeholders are the owner's Name, the source
        /// instance name or 'UnknownInstance', the member name or 'Unknown', and the link's part
        /// id.
        /// </summary>
        private const string ERROR_DETAILS = "\r\nAutomation: {0}\r\nComponent: {1}\r\nMember Name: {2}\r\nLinkPartID: {3}";
        public void OnDeserializationComplete(object sender)
        {
            // With nothing captured, or with a pass already completed, there is nothing to
            // resolve, so repeated completion callbacks return here.
            if(mObjectsNavigator == null && mLinksNavigator == null)
                return;

            // The sender also serves as the provider for the index and notification services.
            IServiceProvider serviceProvider = sender as IServiceProvider;
            if(serviceProvider == null)
            {
                throw new ArgumentException("sender must implement IServiceProvider");
            }


            mComponentIndexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            if(mComponentIndexService == null)
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));                    
            

            // Objects are parsed before links because links look up their endpoints by part id in
            // mObjects. Any exception from an object leaves this method at that point, with the
            // navigators still set.
            if(mObjectsNavigator != null && mObjectsNavigator.HasChildren)
            {
                // The captured navigator itself is moved across the children, so its earlier
                // position is lost after this loop.
                mObjectsNavigator.MoveToFirstChild();
                do
                {
                    ParseConnectionBlockXmlElement(mObjectsNavigator);
                } while(mObjectsNavigator.MoveToNext());
            }

            if(mLinksNavigator != null && mLinksNavigator.HasChildren)
            {
                mLinksNavigator.MoveToFirstChild();
                do
                {
                    // Only InvalidLinkException is caught. It is published to diagnostics and
                    // shown to the user, then the loop moves on to the next link.
                    try
                    {
                        ParseRuntimeLinkXmlElement(mLinksNavigator);
                    }
                    catch(InvalidLinkException ex)
                    {
                        Diagnostic.PublishException(ex, null);
                        // The notification service is fetched only when a link fails; if it is
                        // absent, the loop aborts with ServiceNotAvailableException.
                        INotificationService notification = serviceProvider.GetService(typeof(INotificationService)) as INotificationService;
                        if(notification == null)
                            throw new ServiceNotAvailableException(typeof(INotificationService));

                        string message = "Error creating runtime link!" + Environment.NewLine + Environment.NewLine;
                        message += ex.Message;

                        notification.ShowError(message);
                    }
                } while(mLinksNavigator.MoveToNext());
            }

            // Clearing the navigators makes a later OnDeserializationComplete return at once and
            // lets Deserialize capture again. The index service is dropped because only the parse
            // methods use it.
            mObjectsNavigator = null;
            mLinksNavigator = null;
            mComponentIndexService = null;
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// A public field that this class never reads or writes.
        /// </summary>
        public string Name;
        IDesignComponent mOwner;
        Hashtable mObjects;
        XPathNavigator mObjectsNavigator;
        XPathNavigator mLinksNavigator;
        IComponentIndexService mComponentIndexService;
        bool mDisposed;
        #endregion
    }
}

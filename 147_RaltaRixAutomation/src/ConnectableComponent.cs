/*
 * Lets a derived component declare properties, methods and events at run time through
 * DynamicMembers and have each one appear as a header or body fitting. In design mode,
 * CreateDataFittings clears both the member list and the private value table and then calls
 * CreateDynamicMembers, which a derived class overrides to call the AddHeader and AddBody helpers.
 * Values of dynamic properties live in the properties hashtable: the getters and setters consult
 * it first and fall back to the base class for anything else. Small XML helpers are also provided
 * for derived classes that read or write their own elements.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Base class for all components.  
    /// </summary>
    public abstract class ConnectableComponent : ConnectableWorker, IDynamicMemberProvider,
                                                 IDynamicPropertyHandler, IDynamicMethodHandler, IDynamicEventHandler
    {
        /// <summary>
        /// Holds the values of dynamic properties, keyed by property name. An entry exists only
        /// once a non-null default was given or a value was set.
        /// </summary>
        private Hashtable properties;

        /// <summary>
        /// Constructor if used must be passed a valid non-null container.
        /// </summary>
        /// <param name="container"></param>
        public ConnectableComponent(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            if (container != null)
                container.Add(this);

            // The component is added to the container before its own components container is
            // created. A null container just skips registration, which is what the default
            // constructor passes.
            InitializeComponent();
            properties = new Hashtable();
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConnectableComponent() : this(null)
        { }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here, and only on an explicit Dispose
            // (disposing true), not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        protected override void CreateDataFittings()
        {
            ErrorAPI.LogMethod(this, "CreateDataFittings");
            // Rebuilding happens only in design mode; at run time the members and stored values
            // are left as they are. Clearing both first keeps members from a previous build from
            // surviving next to the new ones.
            if (DesignMode)
            {
                DynamicMembers.Clear();
                properties.Clear();
                CreateDynamicMembers();
                FireFittingsChanged();
            }
        }

        /// <summary>
        /// Derived implementation must handle this call in order to code create dynamic members.
        /// </summary>
        protected virtual void CreateDynamicMembers()
        { }

        #region IDYNAMIC INTERFACES
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.HandlerIDE)]
        public override object GetPropertyValue(string propertyName, string source)
        {
            // ContainsKey is used so that an entry holding null still wins over the base lookup.
            if (properties.ContainsKey(propertyName))
                return properties[propertyName];
            return base.GetPropertyValue(propertyName, source);
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.HandlerIDE)]
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
        {
            // The execution arguments are not used, so every execution reads the same stored value
            // for an output.
            return GetPropertyValue(outputName, string.Empty);
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.HandlerIDE)]
        public override void SetPropertyValue(string propertyName, object newValue, string source)
        {
            // A name that is already stored is overwritten directly. Otherwise DynamicMembers is
            // scanned for a property of that name, and only a match creates a new entry; names not
            // declared dynamically go to the base setter. Example: after AddProperty("Count",
            // typeof(int), true, true) with no value, the first set of Count passes the scan and
            // creates the entry.
            if (properties.ContainsKey(propertyName))
            {
                properties[propertyName] = newValue;
                return;
            }
            PropertyInfo pi = null;
            foreach (MemberInfo mi in DynamicMembers)
            {
                if (mi is PropertyInfo && mi.Name == propertyName)
                {
                    pi = mi as PropertyInfo;
                    break;
                }
            }
            if (pi != null)
            {
                properties[propertyName] = newValue;
                return;

            }
            base.SetPropertyValue(propertyName, newValue, source);
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.HandlerIDE)]
        public virtual object InvokeMethod(string methodName, object[] parameters, string source)
        {
            // Type.GetMethod(string) finds only public methods and throws AmbiguousMatchException
            // when the name is overloaded, so a dynamic method has to be backed by a single public
            // method of that name on the concrete type.
            MethodInfo method = this.GetType().GetMethod(methodName);
            ErrorAPI.Verify(method, "Couldn't find dynamic method '{0}' in class '{1}'.", methodName, this.GetType().Name);
            return SafeInvokeHelper.Invoke(this, method, parameters);
        }

        public virtual void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string source)
        {
            // The event must exist as a public CLR event on the concrete type, and the instance
            // returned is always this one.
            eventInfo = this.GetType().GetEvent(name);
            ErrorAPI.Verify(eventInfo, "Couldn't find dynamic event '{0}' in class '{1}'.", name, this.GetType().Name);
            instance = this;
        }
        #endregion

        #region DYNAMIC MEMBER METHODS
        protected void AddProperty(string name, Type type, bool canRead, bool canWrite, object value)
        {
            ErrorAPI.Require(name, "name");
            DynamicMembers.AddProperty(name, type, canRead, canWrite);
            // A null value stores nothing, so GetPropertyValue falls through to the base class
            // until a value is set.
            if (value != null)
                this.properties[name] = value;
        }

        protected void AddProperty(string name, Type type, bool canRead, bool canWrite)
        {
            ErrorAPI.Require(name, "name");
            AddProperty(name, type, canRead, canWrite, null);
        }

        protected DynamicParameterInfo NewParameter(string name, Type type, bool isIn, bool isOut, int position)
        {
            return new DynamicParameterInfo(name, type, isIn, isOut, position);
        }

        protected void AddMethod(string name, Type returnType, params DynamicParameterInfo[] parms)
        {
            ErrorAPI.Require(name, "name");
            // All AddMethod overloads end here; the shorter ones supply typeof(void) as the return
            // type and an empty parameter array.
            this.DynamicMembers.AddDynamicMethod(name, parms,
                                                 returnType, false, null);

        }

        protected void AddMethod(string name, params DynamicParameterInfo[] parms)
        {
            ErrorAPI.Require(name, "name");
            AddMethod(name, typeof(void), parms);
        }

        protected void AddMethod(string name, Type returnType)
        {
            ErrorAPI.Require(name, "name");
            AddMethod(name, returnType, new DynamicParameterInfo[] { });
        }

        protected void AddMethod(string name)
        {
            ErrorAPI.Require(name, "name");
            AddMethod(name, typeof(void));
        }

        protected void AddEvent(string name)
        {
            ErrorAPI.Require(name, "name");
            // Every dynamic event is registered as ExecutionEventHandler, whatever the delegate
            // type of the CLR event with that name.
            this.DynamicMembers.AddEvent(name, typeof(ExecutionEventHandler));
        }

        protected void AddHeaderProperty(string name, Type type, bool canRead, bool canWrite, object defaultValue)
        {
            ErrorAPI.Require(name, "name");
            // The header and body helpers differ only in which fitting collection receives the new
            // fitting. The default value is both stored as the property value and passed to the
            // PropertyConnectionInfo.
            AddProperty(name, type, canRead, canWrite, defaultValue);

            PropertyConnectionInfo pci = new PropertyConnectionInfo(name, type, canRead, canWrite, defaultValue);
            DataFitting df = new DataFitting(this.UniqueId, pci, Site);
            HeaderFittings.Add(df);
        }

        protected void AddHeaderMethod(string name)
        {
            ErrorAPI.Require(name, "name");
            // The method is registered as a void, parameterless dynamic method whatever its real
            // signature, while the ExecutionFitting is bound to the reflected MethodInfo. A public
            // method of this name therefore has to exist on the concrete type.
            MethodInfo method = this.GetType().GetMethod(name);
            ErrorAPI.Verify(method, "Couldn't find method '{0}' in class '{1}'.", name, this.GetType().Name);
            AddMethod(name);
            ExecutionFitting ef = new ExecutionFitting(name, this.UniqueId, method,
                                                       null, null, Site);
            HeaderFittings.Add(ef);
        }

        protected void AddHeaderEvent(string name)
        {
            ErrorAPI.Require(name, "name");
            // As with header methods, a public CLR event of this name must exist, because the
            // CustomFitting binds to its EventInfo.
            EventInfo ei = this.GetType().GetEvent(name);
            ErrorAPI.Verify(ei, "Couldn't find event '{0}' in class '{1}'.", name, this.GetType().Name);
            AddEvent(name);
            CustomFitting cf = new CustomFitting(name, null, null, this.UniqueId, ei, Site);
            HeaderFittings.Add(cf);
        }

        protected void AddBodyProperty(string name, Type type, bool canRead, bool canWrite, object defaultValue)
        {
            ErrorAPI.Require(name, "name");
            // Takes the same steps as AddHeaderProperty, but the fitting goes into BodyFittings.
            AddProperty(name, type, canRead, canWrite, defaultValue);

            PropertyConnectionInfo pci = new PropertyConnectionInfo(name, type, canRead, canWrite, defaultValue);
            DataFitting df = new DataFitting(this.UniqueId, pci, Site);
            BodyFittings.Add(df);
        }

        protected void AddBodyMethod(string name)
        {
            ErrorAPI.Require(name, "name");
            MethodInfo method = this.GetType().GetMethod(name);
            ErrorAPI.Verify(method, "Couldn't find method '{0}' in class '{1}'.", name, this.GetType().Name);
            AddMethod(name);
            ExecutionFitting ef = new ExecutionFitting(name, this.UniqueId, method,
                                                       null, null, Site);
            BodyFittings.Add(ef);
        }

        protected void AddBodyEvent(string name)
        {
            ErrorAPI.Require(name, "name");
            EventInfo ei = this.GetType().GetEvent(name);
            ErrorAPI.Verify(ei, "Couldn't find event '{0}' in class '{1}'.", name, this.GetType().Name);
            AddEvent(name);
            CustomFitting cf = new CustomFitting(name, null, null, this.UniqueId, ei, Site);
            BodyFittings.Add(cf);
        }

        #endregion

        #region PROTECTED HELPERS
        /// <summary>
        /// Creates a <see cref="XmlElement"/> of <b>name</b> and appends it to <paramref name="parent"/>.
        /// </summary>
        /// <param name="parent">The parent node to which the created element will be appended.</param>
        /// <param name="name">The name that the created node will have.</param>
        /// <returns>The newly created element which will be the last child of <paramref name="parent"/>.</returns>
        protected XmlElement NewElement(XmlElement parent, string name)
        {
            // The element is created from the parent's owner document, so the parent must already
            // belong to a document.
            XmlElement node = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Create a new attribute of <paramref name="name"/> and set its value to <b>value</b> where
        /// <b>value</b> will be converted to its string representation via a call to <see cref="StringAPI.Str"/>.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected XmlAttribute NewAttribute(XmlElement elem, string name, object value)
        {
            XmlAttribute node = elem.OwnerDocument.CreateAttribute(name);
            node.Value = StringAPI.Str(value);
            elem.Attributes.Append(node);
            return node;
        }

        /// <summary>
        /// Return child element of <paramref name="elem"/> whose name is <paramref name="name"/>.. 
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="name">The element name.</param>
        /// <returns>The element whose name matches <paramref name="name"/> and is an immediate child of <paramref name="elem"/>.</returns>
        protected XmlElement FindElement(XmlElement elem, string name)
        {
            XmlElement child = null;
            // GetElementsByTagName searches all descendants in document order, not just direct
            // children, so the first match at any depth is returned. The result is null when
            // nothing matches.
            XmlNodeList nodeList = elem.GetElementsByTagName(name);
            if (nodeList.Count > 0)
            {
                child = (nodeList[0]) as XmlElement;
            }
            return child;
        }

        /// <summary>
        /// Returns the value of the attribute <paramref name="attrName"/> for element <paramref name="elem"/>.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        protected string GetAttribute(XmlElement elem, string attrName)
        {
            string value = null;
            // Returns null rather than an empty string when the attribute is absent, so callers
            // can tell the two cases apart.
            XmlAttribute attr = elem.Attributes[attrName];
            if (attr != null)
                value = attr.Value;
            return value;
        }

        #endregion
    }
}

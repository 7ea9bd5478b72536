/*
 * Serves as a base for components whose properties, methods and events are declared at run time.
 * Subclasses override UpdateMembers and call the Add helpers to register descriptions in a
 * DynamicMemberCollection. Property values live in a name-keyed table, while method calls and
 * event hookups are resolved by reflection against the concrete subclass. The source argument of
 * every handler is ignored here.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using RaltaRix;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.Exceptions;

namespace RaltaRix.Automation
{
    [ToolboxItem(true)]
    public abstract class AutomationComponent : 
        System.ComponentModel.Component,

        IDynamicMemberProvider,
        IDynamicPropertyHandler,
        IDynamicMethodHandler,
        IDynamicEventHandler
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// Descriptions of the dynamic members; created once in the constructor and emptied, never
        /// replaced, by UpdateMembers.
        /// </summary>
        private DynamicMemberCollection members;
        /// <summary>
        /// Current values of dynamic properties by name; a name with no stored value reads as null.
        /// </summary>
        private Hashtable properties;

        public AutomationComponent(System.ComponentModel.IContainer container)
        {
            // A null container, as passed by the parameterless constructor, leaves the component
            // unsited.
            if (container != null)
                container.Add(this);

            InitializeComponent();
            members = new DynamicMemberCollection(this);
            properties = new Hashtable();
        }

        public AutomationComponent() : this(null) 
        {
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        #region IDynamicMemberProvider

        /// <summary>
        /// Content serialization makes the designer write out the collection's items rather than
        /// assign the property, which has no setter.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Indirect)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public DynamicMemberCollection DynamicMembers
        {
            get
            {
                return members;
            }
        }

        #endregion

        #region IDynamicPropertyHandler

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Indirect)]
        public virtual object GetPropertyValue(string propertyName, string source)
        {
            // Hashtable returns null for a missing key, so unknown names and properties added
            // without a value both yield null instead of failing.
            return properties[propertyName];
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Indirect)]
        public virtual void SetPropertyValue(string propertyName, object newValue, string source)
        {
            // Adds the key if absent or overwrites it; the name is not checked against the
            // registered members.
            properties[propertyName] = newValue;
        }

        #endregion

        #region IDynamicMethodHandler

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Direct)]
        public virtual object InvokeMethod(string methodName, object[] parameters, string source)
        {
            // Since we don't have parameter type info (for overload resolution),
            // we'll use whatever the default resolution mechanism is.
            MethodInfo method = this.GetType().GetMethod(methodName);

            // GetMethod by name alone sees only public methods, so a nonpublic or misspelled name
            // leaves method null for this check.
            ErrorAPI.Verify(method, "Couldn't find dynamic method '{0}' in class '{1}'.",
                methodName, this.GetType().Name);

            // Arguments are passed in the order given, with no conversion to the method's
            // parameter types here.
            return SafeInvokeHelper.Invoke(this, method, parameters);
        }


        #endregion

        #region IDynamicEventHandler

        public virtual void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string source)
        {
            // The event must be a public event declared on the concrete type; callers attach
            // handlers to it on the instance returned below.
            eventInfo = this.GetType().GetEvent(name);

            ErrorAPI.Verify(eventInfo, "Couldn't find dynamic event '{0}' in class '{1}'.", 
                name, this.GetType().Name);

            instance = this;
        }

        #endregion

        #region Dynamic Member Helpers

        /// <summary>
        /// Overrides that rebuild members should call this first, since it drops every description
        /// and every stored property value.
        /// </summary>
        protected virtual void UpdateMembers()
        {
            members.Clear();
            properties.Clear();
        }

        protected void AddProperty(string name, Type type, bool canRead, bool canWrite, object value)
        {
            ErrorAPI.Require(name, "name");
            members.AddProperty(name, type, canRead, canWrite);
            // A null value stores nothing, which reads back the same as storing null.
            if (value != null)
                properties[name] = value;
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
            // Every AddMethod overload ends here; shorter forms default to a void return and an
            // empty parameter array.
            members.AddDynamicMethod(name, parms, returnType, false, null);
        }
        protected void AddMethod(string name, params DynamicParameterInfo[] parms)
        {
            ErrorAPI.Require(name, "name");
            AddMethod(name, typeof(void), parms);
        }
        protected void AddMethod(string name, Type returnType)
        {
            ErrorAPI.Require(name, "name");
            AddMethod(name, returnType, new DynamicParameterInfo[0]);
        }
        protected void AddMethod(string name)
        {
            ErrorAPI.Require(name, "name");
            AddMethod(name, typeof(void));
        }

        protected void AddEvent(string name)
        {
            ErrorAPI.Require(name, "name");
            // Events are always described with the EventHandler delegate type, so handlers must
            // match that signature.
            members.AddEvent(name, typeof(EventHandler));
        }
        #endregion
    }
}

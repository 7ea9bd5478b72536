/*
 * An exception that records which connectable host failed, where the host is also treated as a
 * component. The full constructor reads four details from the host: the unique id of its design
 * component, its instance id, the name of its automation and its instance name. The shorter
 * constructors pass a null inner exception, and an empty message when none is given, so the
 * details are always captured when the exception is built. Read-only properties then expose them.
 */
using System;
using RaltaRix.Utils;
using System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
    /// <summary>
    /// an Exception class used for Connectable objects
    /// </summary>
    public class ConnectableException : ApplicationException
    {
        #region Member Fields

        /// <summary>
        /// The four fields are assigned only in the constructor, so they keep the host's state as
        /// it was when the exception was created.
        /// </summary>
        private ComponentIdentity mConnectableHostId;
        private ComponentIdentity mInstanceId;
        private string mAutomationName;
        private string mInstanceName;

        #endregion //Member Fields

        #region Constructors

        /// <summary>
        /// a constructor which takes a IConnectableHost and the reason for the exception
        /// and the inner exception the was fired.
        /// </summary>
        public ConnectableException( IConnectableHost connectableHost, string message, Exception innerException )
            : base( message, innerException )
        {
            // The host must also be an IComponent, or the cast throws while the exception is being
            // built.
            mConnectableHostId = ExtendedProperty.GetUniqueId( (IComponent)connectableHost );
            mInstanceId = connectableHost.InstanceUniqueId;
            // Finds the design component behind this instance and takes the name of its site, so
            // that component must be sited when the exception is created.
            mAutomationName = ((IComponent)HierarchyHelper.GetDesignComponentForInstance( (IComponent)connectableHost )).Site.Name;
            mInstanceName = connectableHost.InstanceName;
        }
        /// <summary>
        /// a constructor which takes a IConnectableHost and the reason for the exception
        /// </summary>
        public ConnectableException( IConnectableHost connectableHost, string message )
            : this( connectableHost, message, null )
        {
        }
        /// <summary>
        /// a constructor which takes a IConnectableHost only
        /// </summary>
        public ConnectableException( IConnectableHost connectableHost )
            : this( connectableHost, string.Empty, null )
        {
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// gets the unique id of the actual offending Connectable design component
        /// </summary>
        public ComponentIdentity ConnectableHostId
        {
            get { return mConnectableHostId; }
        }

        /// <summary>
        /// gets the unique id of the actual offending Connectable instance
        /// </summary>
        public ComponentIdentity InstanceId
        {
            get { return mInstanceId; }
        }

        /// <summary>
        /// gets the name of the offending automation in which the Connectable resides
        /// </summary>
        public string AutomationName
        {
            get { return mAutomationName; }
        }

        /// <summary>
        /// gets the name of the offending Connectable instance
        /// </summary>
        public string InstanceName
        {
            // Later changes to the host's instance name do not affect this value.
            get { return mInstanceName; }
        }

        #endregion //Properties
    }
}

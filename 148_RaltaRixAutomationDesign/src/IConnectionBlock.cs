/*
 * Core contract for a block on the automation canvas: it has a position, is disposable and
 * custom-serialized, belongs to a connectable host and exposes ports and links. A block is set up
 * with Initialize, refreshed with Resync and told of its removal through OnRemove. Its ports can
 * be found by member name, member kind, direction and member component id.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Reflection;

namespace RaltaRix.Automation.Design
{
    public interface IConnectionBlock : RaltaRix.Automation.Design.ConnectionBlocks.IObjectPosition, IDisposable, ICustomSerialization
    {
        /// <summary>
        /// The host is exposed both as the concrete ConnectableHost type and as the
        /// IConnectableHost interface.
        /// </summary>
        ConnectableHost ConnectableHost { get; }
        IConnectableHost Connectable { get; }
        /// <summary>
        /// Gets the Component ID of the connectable (DataOutPort, DataInPort, and ExecutionInPort ports have this value).
        /// </summary>
        ComponentIdentity ConnectableUniqueId { get; }

        /// <summary>
        /// Gets the default execution port (if it exists).
        /// </summary>
        IConnectionPort DefaultExecutionOutPort { get; }
        /// <summary>
        /// Gets the execution InPort (if it exists).
        /// </summary>
        IConnectionPort DefaultExecutionInPort { get; }

        /// <summary>
        /// Gets a value indicating whether the block prefers direct assignment (implicit snippet creation of the assignment is not used).
        /// </summary>
        bool PreferDirectDataAssignment { get; }

        /// <summary>
        /// Integer part id; the same kind of key is accepted by IAutomationView.ScrollToVisible and
        /// by IAutomationDesigner.DeleteBlock.
        /// </summary>
        int PartID { get; }       
        string FullName { get; }
        bool RequiresExecution { get; }
        bool ExecutionConnected { get; }
        /// <summary>
        /// Takes the owning host, a service provider for designer services, and initialCreate,
        /// which marks the block's first creation.
        /// </summary>
        void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate);
        void Resync();
        /// <summary>
        /// Finds a port by member name, MemberTypes kind, in or out direction and the member's
        /// component id.
        /// </summary>
        IConnectionPort GetPort(string memberName, MemberTypes memberType, bool inPort, ComponentIdentity memberComponentId);
        void OnRemove();
        void StartRenaming();
        /// <summary>
        /// Represents whether or not this block will eventually be executed. Any block with unconnected required ports, will have WillExecute=false.
        /// After evaluation has taken place, if a fitting is required and it is not evaluatable then WillExecute=false. Evaluatability of fittings is 
        /// different during debug and after debug has ended.
        /// </summary>
        bool WillExecute { get; }
        /// <summary>
        /// Links attached to the block, offered as one whole set and also split into incoming and
        /// outgoing.
        /// </summary>
        IEnumerable<IAutomationLink> ConnectedLinks { get; }
        IEnumerable<IAutomationLink> IncomingLinks { get; }
        IEnumerable<IAutomationLink> OutgoingLinks { get; }

        /// <summary>
        /// SetHighlight applies a HighlightType, and Unhighlight clears it.
        /// </summary>
        void SetHighlight(HighlightType highlightType);
        void Unhighlight();

        IEnumerable<IConnectionPort> GetPorts();
        void EnableKeyExceptionHandling();
    }
}

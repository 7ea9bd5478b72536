/*
 * One port on a block. It identifies its member and owning host, says whether it is an input port
 * or a data port and which data type it carries, and exposes its links, which ClearLinks removes.
 */
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Automation.Design
{
    public interface IConnectionPort
    {
        /// <summary>
        /// MemberComponentId can be set, while ConnectableId is read-only.
        /// </summary>
        ComponentIdentity MemberComponentId { get; set; }
        ComponentIdentity ConnectableId { get; }
        string MemberName { get; }
        MemberInfo MemberInfo { get; }
        IConnectableHost ConnectableHost { get; }
        bool IsConnectable { get; set; }
        bool Connected { get; }
        IConnectionBlock ConnectionBlock { get; }
        IFittingBlock FittingBlock { get; }
        int LinksCount { get; }
        IEnumerable<IAutomationLink> OutgoingLinks { get; }
        IEnumerable<IAutomationLink> IncomingLinks { get; }
        IEnumerable<IAutomationLink> AutomationLinks { get; }
        ConnectionPortStyle PortStyle { get; }
        bool IsDataPort { get; }
        bool InputPort { get; }
        Type DataType { get; }
        void ClearLinks();
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

using Northwoods.Go;

using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Serialization;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// A link of the automation diagram: from an out port of one block to an in port of another. An execution link
    /// (from an event or a decision value to a method) orders the blocks' work; a data link (from a property to a
    /// property) carries a value.
    /// </summary>
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class AutomationLink : GoLink, IAutomationLink, ICustomSerialization, IServiceProvider
    {
        // The names the saved links use (the link validator reads the same ones).
        private const string FROM_NODE = "From";
        private const string TO_NODE = "To";
        private const string PART_ID_ATTRIB = "PartID";
        private const string CONNECTABLE_ID_ATTRIB = "ConnectableId";
        private const string MEMBER_COMP_ID_ATTRIB = "MemberComponentId";
        private const string PORT_TYPE_ATTRIB = "PortType";
        private const string PORT_NAME_ATTRIB = "PortName";
        private const string PARENT_MEMBER_ATTRIB = "ParentMemberName";
        private const string DECISION_VALUE_ATTRIB = "DecisionValue";
        private const string ASYNCHRONOUS_ATTRIB = "Asynchronous";
        private const string LOG_BEFORE_ATTRIB = "LogBeforeExecution";
        private const string LOG_AFTER_ATTRIB = "LogAfterExecution";
        private const string LINK_POINTS = "LinkPoints";

        private int mIgnoreChangesCount;
        private BreakpointStyle mBreakpointStyle = BreakpointStyle.None;
        private Color? mTempLinkColor;

        /// <summary>The theme the links draw themselves with (set by the designer).</summary>
        public static IAutomationThemeService AutomationThemeService { get; set; }

        public AutomationLink()
        {
            Selectable = true;
            SetLineStyle();
        }

        #region Ports and blocks

        public int LinkPartId => PartID;

        /// <summary>The port the link was drawn from.</summary>
        public IConnectionPort FromConnectionPort
        {
            get { return FromPort as IConnectionPort; }
            set { FromPort = (IGoPort)value; }
        }

        /// <summary>The port the link was drawn to.</summary>
        public IConnectionPort ToConnectionPort
        {
            get { return ToPort as IConnectionPort; }
            set { ToPort = (IGoPort)value; }
        }

        /// <summary>The out port the link leaves (whichever end it was drawn from).</summary>
        public ConnectionPort SourcePort
        {
            get
            {
                ConnectionPort from = FromPort as ConnectionPort;
                ConnectionPort to = ToPort as ConnectionPort;
                if (from != null && from.InputPort && to != null && !to.InputPort) return to;
                return from;
            }
        }

        /// <summary>The in port the link enters.</summary>
        public ConnectionPort TargetPort
        {
            get
            {
                ConnectionPort from = FromPort as ConnectionPort;
                ConnectionPort to = ToPort as ConnectionPort;
                if (from != null && from.InputPort && to != null && !to.InputPort) return from;
                return to;
            }
        }

        public IConnectionBlock FromBlock => SourcePort?.ConnectionBlock;

        public IConnectionBlock ToBlock => TargetPort?.ConnectionBlock;

        /// <summary>True when the link carries execution (its source is an event or a decision value).</summary>
        public bool ExecutionLink => SourcePort != null && SourcePort.PortStyle == ConnectionPortStyle.Execution;

        public bool IsExecutionLink => ExecutionLink;

        public bool IsDecisionLink => SourcePort is DecisionEventPort;

        public bool IsDataLink => SourcePort != null && !ExecutionLink;

        /// <summary>The port an end of the link was connected to before it was relinked.</summary>
        public ConnectionPort PreviousFromPort { get; private set; }

        /// <summary>True while a relink is to be told to the connection service as port connections.</summary>
        public bool SendPortConnectionEvents { get; private set; }

        /// <summary>True while the link is being taken out of the diagram.</summary>
        public bool IsRemoving { get; set; }

        public bool Asynchronous { get; set; }

        public string LogBeforeExecution { get; set; }

        public string LogAfterExecution { get; set; }

        /// <summary>The designer view the link is shown in.</summary>
        public AutomationDesignerControl AutomationDesignerControl =>
            (((Document as AutomationDocument)?.Automator as IComponent)?.Site?.GetService(typeof(IAutomationView))) as AutomationDesignerControl;

        public PointF[] LinkPoints => Enumerable.Range(0, PointsCount).Select(GetPoint).ToArray();

        /// <summary>The point the arrow ends at (the last point of the line).</summary>
        public PointF ToArrowEndPoint => PointsCount > 0 ? GetPoint(PointsCount - 1) : PointF.Empty;

        public PointF GetMidPoint()
        {
            if (PointsCount == 0) return Center;
            PointF a = GetPoint(0), b = GetPoint(PointsCount - 1);
            if (PointsCount > 2)
            {
                a = GetPoint(PointsCount / 2 - 1);
                b = GetPoint(PointsCount / 2);
            }
            return new PointF((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        /// <summary>Draws the line again between the ports.</summary>
        public void CalculateRoute() => UpdateRoute();

        /// <summary>Puts the link back on its ports after a block was expanded.</summary>
        public void RestoreLink()
        {
            IGoPort from = FromPort, to = ToPort;
            if (from != null) from.AddLink(this);
            if (to != null) to.AddLink(this);
            UpdateRoute();
        }

        #endregion

        #region Relinking and removing

        public override IGoPort FromPort
        {
            get => base.FromPort;
            set => ChangePort(value, true);
        }

        public override IGoPort ToPort
        {
            get => base.ToPort;
            set => ChangePort(value, false);
        }

        /// <summary>
        /// Sets one end of the link. When an end that was connected moves to another port, the connection service
        /// hears of it (the old port disconnects, the new one connects).
        /// </summary>
        private void ChangePort(IGoPort port, bool from)
        {
            IGoPort old = from ? base.FromPort : base.ToPort;
            if (from) base.FromPort = port; else base.ToPort = port;

            if (old == null || port == null || old == port || mIgnoreChangesCount > 0) return;

            PreviousFromPort = old as ConnectionPort;
            SendPortConnectionEvents = PreviousFromPort != null && port is ConnectionPort;
            try
            {
                ConnectionService?.OnLinkPortChanged(this);
            }
            finally
            {
                SendPortConnectionEvents = false;
            }
            SetLineStyle();
        }

        private IConnectionService ConnectionService
        {
            get
            {
                return AutomationDesignerControl as IConnectionService
                    ?? GetLinkService(typeof(IConnectionService)) as IConnectionService;
            }
        }

        /// <summary>
        /// Takes the link out of the diagram: both ports are told they are disconnected and the link leaves its ports.
        /// </summary>
        public void DoCleanup(GoDocument document)
        {
            if (IsRemoving) return;
            IsRemoving = true;
            try
            {
                ConnectionPort source = SourcePort, target = TargetPort;
                IConnectionService service = ConnectionService;
                if (service != null)
                {
                    service.OnPortDisconnected(this, source, target, null);
                    service.OnPortDisconnected(this, target, source, null);
                    service.OnLinkRemoved(this);
                }
                if (Parent != null) Parent.Remove(this);
                else (document ?? Document)?.Remove(this);
                Unlink();
            }
            finally
            {
                IsRemoving = false;
            }
            Dispose();
        }

        public new void Remove() => DoCleanup(Document);

        /// <summary>Puts a block into an execution link: the link goes into the block, a new link leaves it.</summary>
        public void InsertBlock(IConnectionBlock block)
        {
            if (block?.DefaultExecutionInPort == null) return;
            InsertBlocks(new[] { block });
        }

        /// <summary>Puts blocks (in their order, the first one's execution in, the last one's out) into the link.</summary>
        public void InsertBlocks(IEnumerable<GoObject> blocks) => InsertBlocks(blocks.OfType<IConnectionBlock>().ToArray());

        private void InsertBlocks(IConnectionBlock[] blocks)
        {
            if (blocks.Length == 0 || !ExecutionLink) return;
            IConnectionBlock first = blocks.FirstOrDefault(b => b.DefaultExecutionInPort != null);
            IConnectionBlock last = blocks.LastOrDefault(b => b.DefaultExecutionOutPort != null);
            if (first == null) return;

            ConnectionPort oldTarget = TargetPort;
            bool forwards = ToPort == oldTarget;
            if (forwards) ToPort = (IGoPort)first.DefaultExecutionInPort;
            else FromPort = (IGoPort)first.DefaultExecutionInPort;

            if (last != null && oldTarget != null)
            {
                AutomationDesignerControl view = AutomationDesignerControl;
                if (view != null) view.CreateLink((IGoPort)last.DefaultExecutionOutPort, oldTarget);
                else
                {
                    var link = new AutomationLink();
                    link.PartID = (Document as AutomationDocument)?.GetNextPartID() ?? -1;
                    link.FromPort = (IGoPort)last.DefaultExecutionOutPort;
                    link.ToPort = oldTarget;
                    if (Parent != null) Parent.Add(link); else Document?.Add(link);
                }
            }
        }

        public void BeginIgnoreChanges() => mIgnoreChangesCount++;

        public void EndIgnoreChanges()
        {
            if (mIgnoreChangesCount > 0) mIgnoreChangesCount--;
        }

        #endregion

        #region Style

        /// <summary>True while the link is shown as highlighted (a temporary colour stands).</summary>
        public bool Highlight { get; set; }

        /// <summary>True while the debugger stands on this link.</summary>
        public bool IsActiveDebugLink { get; set; }

        public float PenWidth
        {
            get { return Pen?.Width ?? 1f; }
            set { Pen = new Pen(Pen?.Color ?? Color.Black, value); }
        }

        public Color? OutlineColor { get; private set; }

        public float OutlineWidth { get; private set; }

        /// <summary>Draws a wider line of the given colour under the link.</summary>
        public void SetOutline(Color color, float width)
        {
            OutlineColor = color;
            OutlineWidth = width;
            InvalidateViews();
        }

        public void SetTempLinkColor(Color color)
        {
            mTempLinkColor = color;
            Pen = new Pen(color, Pen?.Width ?? 1f);
        }

        /// <summary>Sets the line's colour and width from the theme by the kind of link (execution, data, debug).</summary>
        public void SetLineStyle()
        {
            mTempLinkColor = null;
            OutlineColor = null;
            IAutomationThemeService theme = AutomationThemeService;
            Color color;
            if (IsActiveDebugLink && theme != null) color = theme.DebugActiveLinkColor;
            else if (theme != null) color = ExecutionLink ? theme.LinkExecutionColor : theme.LinkDataColor;
            else color = ExecutionLink ? Color.Black : Color.Gray;
            Pen = new Pen(color, IsActiveDebugLink ? 3f : ExecutionLink ? 2f : 1f);
            if (IsActiveDebugLink && theme != null) SetOutline(theme.DebugActiveLinkOutlineColor, 7);
        }

        public bool HasBreakpoint() => mBreakpointStyle != BreakpointStyle.None;

        public void SetBreakpointStyle(BreakpointStyle style)
        {
            mBreakpointStyle = style;
            InvalidateViews();
        }

        public override void Paint(Graphics g, GoView view)
        {
            if (OutlineColor.HasValue && PointsCount >= 2)
            {
                using (var pen = new Pen(OutlineColor.Value, OutlineWidth))
                {
                    g.DrawLines(pen, LinkPoints);
                }
            }
            base.Paint(g, view);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the link: its part id, and for each end the block's part id, the connectable's id, the member's
        /// component id, the member's kind and name (a decision end also its member and value).
        /// </summary>
        public virtual XmlElement Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            XmlElement element = document.CreateElement(IsDecisionLink ? "DecisionEventLink" : name);
            element.SetAttribute(PART_ID_ATTRIB, XmlConvert.ToString(PartID));
            if (Asynchronous) element.SetAttribute(ASYNCHRONOUS_ATTRIB, XmlConvert.ToString(true));
            if (!string.IsNullOrEmpty(LogBeforeExecution)) element.SetAttribute(LOG_BEFORE_ATTRIB, LogBeforeExecution);
            if (!string.IsNullOrEmpty(LogAfterExecution)) element.SetAttribute(LOG_AFTER_ATTRIB, LogAfterExecution);
            element.AppendChild(SerializePort(document, FROM_NODE, SourcePort));
            element.AppendChild(SerializePort(document, TO_NODE, TargetPort));
            XmlElement points = document.CreateElement(LINK_POINTS);
            var converter = new PointConverter();
            foreach (PointF point in LinkPoints)
            {
                XmlElement pointElement = document.CreateElement("Point");
                pointElement.SetAttribute("value", converter.ConvertToInvariantString(Point.Round(point)));
                points.AppendChild(pointElement);
            }
            element.AppendChild(points);
            return element;
        }

        private static XmlElement SerializePort(XmlDocument document, string name, ConnectionPort port)
        {
            XmlElement element = document.CreateElement(name);
            if (port == null) return element;
            var block = port.ConnectionBlock;
            element.SetAttribute(PART_ID_ATTRIB, XmlConvert.ToString(block?.PartID ?? -1));
            element.SetAttribute(CONNECTABLE_ID_ATTRIB, port.ConnectableId.ToString());
            element.SetAttribute(MEMBER_COMP_ID_ATTRIB, (port.MemberComponentId ?? ComponentIdentity.Empty).ToString());
            element.SetAttribute(PORT_TYPE_ATTRIB, (port.MemberInfo?.MemberType ?? MemberTypes.Property).ToString());
            element.SetAttribute(PORT_NAME_ATTRIB, port.MemberName);
            if (port is DecisionEventPort decisionPort)
            {
                element.SetAttribute(PARENT_MEMBER_ATTRIB, decisionPort.ParentMemberName);
                element.SetAttribute(DECISION_VALUE_ATTRIB, decisionPort.DecisionValue);
            }
            return element;
        }

        /// <summary>
        /// Reads a link written by <see cref="Serialize"/> and connects it to the ports of the blocks of the
        /// document (found by their part ids).
        /// </summary>
        public virtual void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            string value = navigator.GetAttribute(PART_ID_ATTRIB, string.Empty);
            if (string.IsNullOrEmpty(value))
                throw new InvalidAutomationLinkException("Could not get PartID attribute for link element");
            PartID = XmlConvert.ToInt32(value);
            value = navigator.GetAttribute(ASYNCHRONOUS_ATTRIB, string.Empty);
            Asynchronous = !string.IsNullOrEmpty(value) && XmlConvert.ToBoolean(value);
            value = navigator.GetAttribute(LOG_BEFORE_ATTRIB, string.Empty);
            LogBeforeExecution = string.IsNullOrEmpty(value) ? null : value;
            value = navigator.GetAttribute(LOG_AFTER_ATTRIB, string.Empty);
            LogAfterExecution = string.IsNullOrEmpty(value) ? null : value;

            XPathNavigator from = navigator.SelectSingleNode(FROM_NODE);
            XPathNavigator to = navigator.SelectSingleNode(TO_NODE);
            if (from == null)
                throw new InvalidAutomationLinkException("Tried to deserialize link but could not find From element.");
            if (to == null)
                throw new InvalidAutomationLinkException("Tried to deserialize link but could not find To element.");

            IEnumerable<IConnectionBlock> blocks = FindBlocks(serviceProvider);
            IGoPort fromPort = FindPort(from, false, blocks);
            IGoPort toPort = FindPort(to, true, blocks);
            if (fromPort == null || toPort == null)
                return; // the document leaves a link whose ports are not found out

            BeginIgnoreChanges();
            try
            {
                FromPort = fromPort;
                ToPort = toPort;
            }
            finally
            {
                EndIgnoreChanges();
            }
            XPathNavigator points = navigator.SelectSingleNode(LINK_POINTS);
            if (points != null)
            {
                var converter = new PointConverter();
                var list = new List<PointF>();
                foreach (XPathNavigator point in points.SelectChildren(XPathNodeType.Element))
                {
                    string text = point.GetAttribute("value", string.Empty);
                    if (!string.IsNullOrEmpty(text)) list.Add((Point)converter.ConvertFromInvariantString(text));
                }
                if (list.Count >= 2) SetPoints(list.ToArray());
            }
            SetLineStyle();
        }

        /// <summary>Finds the port a saved end names on the block of its part id, in the document being read.</summary>
        private static IGoPort FindPort(XPathNavigator navigator, bool inPort, IEnumerable<IConnectionBlock> blocks)
        {
            string value = navigator.GetAttribute(PART_ID_ATTRIB, string.Empty);
            if (string.IsNullOrEmpty(value)) return null;
            int partId = XmlConvert.ToInt32(value);
            string memberName = navigator.GetAttribute(PORT_NAME_ATTRIB, string.Empty);
            string decisionValue = navigator.GetAttribute(DECISION_VALUE_ATTRIB, string.Empty);
            string parentMember = navigator.GetAttribute(PARENT_MEMBER_ATTRIB, string.Empty);
            MemberTypes memberType = MemberTypes.All;
            value = navigator.GetAttribute(PORT_TYPE_ATTRIB, string.Empty);
            if (!string.IsNullOrEmpty(value)) memberType = (MemberTypes)Enum.Parse(typeof(MemberTypes), value, true);
            ComponentIdentity memberComponentId = ComponentIdentity.Empty;
            value = navigator.GetAttribute(MEMBER_COMP_ID_ATTRIB, string.Empty);
            if (!string.IsNullOrEmpty(value)) memberComponentId = new ComponentIdentity(value);

            IConnectionBlock block = blocks.FirstOrDefault(b => b.PartID == partId);
            if (block == null) return null;
            if (!string.IsNullOrEmpty(decisionValue) && block is IDecisionPortBlock decisionBlock)
                return decisionBlock.GetDecisionPort(parentMember, decisionValue);
            return block.GetPort(memberName, memberType, inPort, memberComponentId) as IGoPort;
        }

        /// <summary>
        /// The blocks the link's ends may name: those of its document, else (a link read before it joins one) those of
        /// the document of the automation being designed.
        /// </summary>
        private IEnumerable<IConnectionBlock> FindBlocks(IServiceProvider serviceProvider)
        {
            var document = Document as AutomationDocument;
            if (document == null)
            {
                var host = serviceProvider?.GetService(typeof(IDesignerHost)) as IDesignerHost;
                document = (host?.RootComponent as Automator)?.AutomationDocument as AutomationDocument;
            }
            return document?.GetBlocks() ?? Enumerable.Empty<IConnectionBlock>();
        }

        #endregion

        #region IComponent, IServiceProvider

        public ISite Site { get; set; }

        public event EventHandler Disposed;

        public virtual void Dispose()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A service of the link's site, else of the designer view that shows the link.</summary>
        public object GetService(Type serviceType) => GetLinkService(serviceType);

        public T GetService<T>() where T : class => GetLinkService(typeof(T)) as T;

        private object GetLinkService(Type serviceType)
        {
            if (serviceType == typeof(IServiceProvider)) return this;
            object service = Site?.GetService(serviceType);
            if (service == null && AutomationDesignerControl is IServiceProvider view && !ReferenceEquals(view, this))
                service = view.GetService(serviceType);
            return service;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

using Northwoods.Go;

using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// A port of a block on the automation diagram: one member (method, event, property) of the block's connectable.
    /// Method and event ports carry execution (a method is entered, an event leaves); property ports carry data.
    /// Links go from an out port to an in port.
    /// </summary>
    [ToolboxItem(false)]
    public class ConnectionPort : GoPort, IConnectionPort, IStyleable
    {
        private readonly bool mInputPort;
        private MemberInfo mMemberInfo;
        private readonly IServiceProvider mServiceProvider;
        private ComponentIdentity mMemberComponentId;
        private bool mIsConnectable = true;

        public ConnectionPort(bool inputPort, MemberInfo memberInfo, ComponentIdentity memberComponentId, IServiceProvider serviceProvider)
        {
            mInputPort = inputPort;
            mMemberInfo = memberInfo;
            mMemberComponentId = memberComponentId ?? ComponentIdentity.Empty;
            mServiceProvider = serviceProvider;

            IsValidDuplicateLinks = false;
            IsValidFrom = !inputPort;
            IsValidTo = inputPort;
            IsValidSelfNode = false;

            Width = 8;
            Height = 8;
            Reshapable = false;
            Resizable = false;
            AutoRescales = false;
            DragsNode = true;

            UpdateStyle();
        }

        /// <summary>The text shown when the mouse rests on the port (the data type of a data port).</summary>
        public string Tooltip { get; set; }

        public override string GetToolTip(GoView view) => Tooltip;

        public ComponentIdentity MemberComponentId
        {
            get { return mMemberComponentId; }
            set { mMemberComponentId = value ?? ComponentIdentity.Empty; }
        }

        /// <summary>The unique id of the connectable of the block the port belongs to.</summary>
        public ComponentIdentity ConnectableId => ConnectableHost?.UniqueId ?? ComponentIdentity.Empty;

        public virtual string MemberName => mMemberInfo?.Name ?? string.Empty;

        /// <summary>The member of the connectable the port stands for (a dynamic member is set anew when it changes).</summary>
        public MemberInfo MemberInfo
        {
            get { return mMemberInfo; }
            set { mMemberInfo = value; }
        }

        public IConnectableHost ConnectableHost => ConnectionBlock?.Connectable;

        public bool IsConnectable
        {
            get { return mIsConnectable; }
            set
            {
                mIsConnectable = value;
                IsValidFrom = value && !mInputPort;
                IsValidTo = value && mInputPort;
                UpdateStyle();
            }
        }

        public bool Connected => LinksCount > 0;

        /// <summary>The block (the nearest enclosing <see cref="IConnectionBlock"/>) the port belongs to.</summary>
        public IConnectionBlock ConnectionBlock
        {
            get
            {
                for (GoObject obj = Parent; obj != null; obj = obj.Parent)
                {
                    if (obj is IConnectionBlock block) return block;
                }
                return null;
            }
        }

        /// <summary>The fitting the port stands in, if any.</summary>
        public IFittingBlock FittingBlock
        {
            get
            {
                for (GoObject obj = Parent; obj != null; obj = obj.Parent)
                {
                    if (obj is IFittingBlock fitting) return fitting;
                    if (obj is IConnectionBlock) return null;
                }
                return null;
            }
        }

        public IEnumerable<IAutomationLink> AutomationLinks => Links.OfType<IAutomationLink>();

        public IEnumerable<IAutomationLink> OutgoingLinks => Links.OfType<AutomationLink>().Where(l => l.SourcePort == this);

        public IEnumerable<IAutomationLink> IncomingLinks => Links.OfType<AutomationLink>().Where(l => l.TargetPort == this);

        /// <summary>Execution for a method (in) or an event (out); data for anything else.</summary>
        public virtual ConnectionPortStyle PortStyle =>
            mMemberInfo is MethodBase || mMemberInfo is EventInfo ? ConnectionPortStyle.Execution : ConnectionPortStyle.Data;

        public bool IsDataPort => PortStyle == ConnectionPortStyle.Data;

        public bool InputPort => mInputPort;

        /// <summary>The type of the value a data port carries.</summary>
        public Type DataType
        {
            get
            {
                if (mMemberInfo is PropertyInfo property) return property.PropertyType;
                if (mMemberInfo is FieldInfo fieldInfo) return fieldInfo.FieldType;
                return null;
            }
        }

        /// <summary>Removes every link of the port from the diagram.</summary>
        public void ClearLinks()
        {
            foreach (IGoLink link in Links.ToArray())
            {
                GoObject obj = link.GoObject;
                if (obj.Parent != null) obj.Parent.Remove(obj);
                else obj.Document?.Remove(obj);
                (link as GoLink)?.Unlink();
            }
        }

        public virtual void UpdateStyle()
        {
            IAutomationThemeService theme = mServiceProvider?.GetService(typeof(IAutomationThemeService)) as IAutomationThemeService;
            if (theme == null) return;

            if (!mIsConnectable)
            {
                Brush = new SolidBrush(theme.DisabledPortColor);
                Pen = new Pen(theme.DisabledPortOutlineColor);
            }
            else
            {
                Color color = PortStyle == ConnectionPortStyle.Execution ? theme.ExecutionPortColor
                    : Connected ? theme.DataPortColor : theme.DisconnectedDataPortColor;
                Brush = new SolidBrush(color);
                Pen = new Pen(theme.GeneralPortOutlineColor);
            }
        }
    }

    /// <summary>
    /// The out port of one value of a decision fitting (true/false, an enum member): execution leaves by it
    /// when the fitting's member has that value.
    /// </summary>
    public class DecisionEventPort : ConnectionPort, IDecisionEventPort
    {
        public DecisionEventPort(string parentMemberName, string decisionValue, IServiceProvider serviceProvider)
            : base(false, null, ComponentIdentity.Empty, serviceProvider)
        {
            ParentMemberName = parentMemberName;
            DecisionValue = decisionValue;
            UpdateStyle();
        }

        public string DecisionValue { get; }

        /// <summary>The member of the fitting whose value decides.</summary>
        public string ParentMemberName { get; }

        public override string MemberName => ParentMemberName;

        /// <summary>Execution leaves by a decision port.</summary>
        public override ConnectionPortStyle PortStyle => ConnectionPortStyle.Execution;
    }
}

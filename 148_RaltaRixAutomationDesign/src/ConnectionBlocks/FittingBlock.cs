/*
 * Draws one row of a connection block in a Northwoods Go diagram and keeps its ports, child
 * decision rows, theming, sensitive-data lock and debug text in step. Initialize must run first:
 * it stores the fitting, host and services, creates the in and out ports, builds decision rows
 * through UpdateChildFittings, resolves sensitivity and lays the row out. Later changes, such as a
 * type cast, the collapse handle toggling or links being restored, all end in Layout of this row
 * and of the parent block, which places ports, handle and child rows. Debug runs call
 * BeginEvaluation, DisplayEvaluation and EndEvaluation, which swap the label text and colours and
 * later put them back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.ComponentModel;
    using Northwoods.Go;
    using RaltaRix.DynamicMembers;
    using RaltaRix.Reflection;
    using RaltaRix.Automation.Design.Debugging;
    using System.Reflection;
    using RaltaRix;
    using RaltaRix.Design;
    using RaltaRix.Serialization;
    using System.Windows.Forms;
    using RaltaRix.Automation.Design.Services;
    using System.Linq;
    using RaltaRix.Services;

    public class FittingBlock : BaseBlock, ICustomSerialization, IPostLinkDeserialization, IContextMenuProvider, IStyleable, IEvaluationFitting, ISensitiveFitting, IFittingBlock
    {
        /// <summary>
        /// Pixel gaps between the lock image and the label: Layout puts the image this far left of
        /// the label and this far below its top.
        /// </summary>
        protected const int LOCK_IMAGE_HORIZONTAL_OFFSET = 2;
        protected const int LOCK_IMAGE_VERTICAL_OFFSET = 2;

        private MemberInfo mInMemberInfo;
        private MemberInfo mOutMemberInfo;
        private ConnectionPort mInPort;
        private ConnectionPort mOutPort;
        /// <summary>
        /// Holds ChildFittingRec values, one per decision row. UpdateChildFittings fills it and
        /// clears it, and it is empty whenever the row is not Expandable.
        /// </summary>
        private ArrayList mChildFittings = new ArrayList();
        /// <summary>
        /// Added to the widest child row in GetBestWidth, so decision text and ports do not touch
        /// the block's right edge.
        /// </summary>
        protected const int CHILD_FITTING_BUFFER = 26;
        /// <summary>
        /// Gap between the collapse handle and the text beside it, used both when placing the label
        /// and when measuring child widths.
        /// </summary>
        protected const int COLLAPSE_HANDLE_BUFFER = 2;
        /// <summary>
        /// Shown instead of an evaluated value when this row or an adjacent linked member is
        /// sensitive.
        /// </summary>
        protected const string HIDDEN_DEBUG_TEXT = "HIDDEN";

        /// <summary>
        /// Set by Collapse and cleared by Expand; it hides the whole row, apart from the handle's
        /// own state, which only hides unconnected decision rows.
        /// </summary>
        private bool mCollapsed;
        private BaseFitting mFitting;
        private IServiceProvider mServiceProvider;
        private IConnectableHost mConnectableHost;
        private ISensitiveDataService mSensitiveDataService;
        private CustomCollapseHandle mCollapseHandle;
        private ToolStripMenuItem mAddWatchMenuItem;
        private const string COLLAPSED = "Collapsed";
        /// <summary>
        /// Space the label can take before it reaches the out port, or the block's right edge when
        /// there is no out port. Layout sets it and SetEvalInfo uses it to shorten long evaluation
        /// text.
        /// </summary>
        private float mMaximumEditorWidth;
        private IAutomationUIBridge mAutomationUiBridgeService;
        private bool mIsDesignerReadOnly;
        protected GoImage mLockImage;
        protected bool mIsSensitive;
        private float mLockImageWidth;
        /// <summary>
        /// Back colour captured by Freeze; while mFreezable is set, UpdateStyle reuses it in design
        /// mode in place of the themed colour.
        /// </summary>
        private Color mDefaultBackColor;
        private bool mFreezable;

        /// <summary>
        /// The row drags its parent node instead of moving on its own, and draws no border. The Add
        /// Watch item is built once here and only offered through GetMenu.
        /// </summary>
        public FittingBlock()
        {
            this.DragsNode = true;
            this.ShowBorder = false;
            this.Movable = false;
            this.mAddWatchMenuItem = new ToolStripMenuItem("Add &Watch");
            this.mAddWatchMenuItem.Click += AddWatchMenuItem_Click;
        }

        protected virtual bool IsStaticValue
        {
            get { return false; }
        }
        
        protected IAutomationThemeService ThemeService { get; private set; }

        public virtual string DisplayName
        {
            get
            {
                return Label.Text;
            }
        }

        public bool IsSensitive
        {
            get { return this.mIsSensitive; }
        }

        /// <summary>
        /// The setter stores the value on the base class, but the getter never reads it and reports
        /// the fitting's own Deletable flag.
        /// </summary>
        public override bool Deletable
        {
            set
            {
                base.Deletable = value;
            }

            get
            {
                return mFitting.Deletable;
            }
        }

        /// <summary>
        /// Like Deletable, the getter ignores the stored value and returns the fitting's Deletable
        /// flag, so selectability follows that flag.
        /// </summary>
        public override bool Selectable
        {
            set
            {
                base.Selectable = value;
            }

            get
            {
                return mFitting.Deletable;
            }
        }

        /// <summary>
        /// True when the out port carries bool or enum data, giving one decision row per value, or
        /// when the host is an event with other source ids, giving one row per source. With no out
        /// port, a non-data port or no data type, it is false.
        /// </summary>
        public bool Expandable
        {
            get
            {
                if ((this.mOutPort == null) || (this.mOutPort.PortStyle != ConnectionPortStyle.Data) ||
                    (this.mOutPort.DataType == null))
                {
                    return false;
                }

                if ((this.mOutPort.DataType == typeof (bool)) || (this.mOutPort.DataType.IsEnum))
                {
                    return true;
                }

                var eventHost = ConnectableHost as ConnectableEvent;
                if ((eventHost != null) && (eventHost.OtherEventSourceIds.Count > 0))
                {
                    return true;
                }

                return false;
            }
        }

        public CustomCollapseHandle CollapseHandle
        {
            get { return this.mCollapseHandle; }
        }

        public bool Collapsed
        {
            get
            {
                return this.mCollapsed;
            }
        }

        public CustomConnectionBlock ConnectionBlock
        {
            get
            {
                return ParentNode as CustomConnectionBlock;
            }
        }

        public BaseFitting Fitting
        {
            get
            {
                return this.mFitting;
            }
            set
            {
                this.mFitting = value;
            }
        }

        public MemberInfo InMemberInfo
        {
            get
            {
                return this.mInMemberInfo;
            }
        }

        public MemberInfo OutMemberInfo
        {
            get
            {
                return this.mOutMemberInfo;
            }
        }

        /// <summary>
        /// Returns the in member, or if one does not exist, the out member.
        /// </summary>
        public virtual MemberInfo DefaultMemberInfo
        {
            get
            {
                MemberInfo defaultMemberInfo;
                if (this.mInMemberInfo != null)
                {
                    defaultMemberInfo = this.mInMemberInfo;
                }
                else
                {
                    defaultMemberInfo = this.mOutMemberInfo;
                }
                return defaultMemberInfo;
            }
            protected set
            {
                if (value == null)
                    return;

                this.mInMemberInfo = value;
                this.mOutMemberInfo = value;
            }
        }

        public IConnectionPort InPort
        {
            get
            {
                return mInPort;
            }
        }

        public IConnectionPort OutPort
        {
            get
            {
                return mOutPort;
            }
        }

        public ConnectionPort ConcreteInPort
        {
            get
            {
                return mInPort;
            }
        }

        public ConnectionPort ConcreteOutPort
        {
            get
            {
                return mOutPort;
            }
        }

        public IConnectableHost ConnectableHost
        {
            get
            {
                return this.mConnectableHost;
            }
        }

        public IServiceProvider ServiceProvider
        {
            get
            {
                return this.mServiceProvider;
            }
        }

        /// <summary>
        /// Horizontal indent of decision rows from the label, taken from the theme, so ThemeService
        /// must be set by Initialize before any layout.
        /// </summary>
        protected int FittingIndent
        {
            get
            {
                return ThemeService.FittingIndentation;
            }
        }

        /// <summary>
        /// Stacks the visible decision rows below the out port, starting 3 pixels under it, and
        /// grows the row's height to cover them. Hidden rows are folded back onto the out port.
        /// Example: out port bottom 20, two visible rows 15 high and top 0 gives y = 23, then 38,
        /// 53, so the height becomes 53. It does nothing when there is no collapse handle.
        /// </summary>
        private void LayoutChildFittings()
        {
            if (this.mCollapseHandle == null)
                return;

            float y = mOutPort.Bottom + 3;
            // Links are offered for showing before the child ports become visible; ShowLink only
            // reveals a link whose two ports are already visible.
            ShowDecisionLinks();
            
            foreach (ChildFittingRec childFittingRec in this.mChildFittings)
            {
                if (this.ShouldShowChildFitting(childFittingRec))
                {
                    childFittingRec.TextBox.Left = this.Label.Left + this.FittingIndent;
                    childFittingRec.TextBox.Top = y;
                    childFittingRec.TextBox.Text = childFittingRec.DecisionValue;
                    childFittingRec.TextBox.Visible = true;
                    // The port is centred on its text for the vertical position, then moved
                    // horizontally to line up with the main out port.
                    childFittingRec.Port.Center = childFittingRec.TextBox.Center;
                    childFittingRec.Port.Left = this.mOutPort.Left;
                    childFittingRec.Port.Visible = true;
                    y = childFittingRec.TextBox.Bottom;
                }
                else
                {
                    this.CollapseChildFitting(childFittingRec);
                }
            }

            this.mRect.Height = y - this.mRect.Top;
        }

        /// <summary>
        /// Clears the text and moves the text box and port onto the row's origin and the out port,
        /// so a hidden row takes no space. DecisionValue is kept, which lets layout restore the
        /// text later.
        /// </summary>
        private void CollapseChildFitting(ChildFittingRec rec)
        {
            rec.TextBox.Text = "";
            rec.TextBox.Position = this.mRect.Position;
            rec.Port.Center = this.mOutPort.Center;
            rec.Port.Visible = false;
        }

        /// <summary>
        /// A link becomes visible only if both end ports are visible, so links into a collapsed or
        /// hidden row stay hidden. A link whose ends are not GoPorts is left as it is.
        /// </summary>
        private void ShowLink(GoLink link)
        {
            GoPort fromPort = link.FromPort as GoPort;
            GoPort toPort = link.ToPort as GoPort;
            if ((fromPort == null) || (toPort == null))
                return;

            if (fromPort.Visible && toPort.Visible)
            {
                link.Visible = true;
            }
        }

        private void HideDecisionLinks()
        {
            foreach (ChildFittingRec rec in this.mChildFittings)
            {
                foreach (GoLink link in rec.Port.Links)
                {
                    link.Visible = false;
                }
            }
        }

        private void ShowDecisionLinks()
        {
            foreach (ChildFittingRec rec in this.mChildFittings)
            {
                foreach (GoLink link in rec.Port.Links)
                {
                    ShowLink(link);
                }
            }
        }

        /// <summary>
        /// With the handle expanded every decision row shows; with it collapsed only rows whose
        /// port has a link stay visible, so wired branches are never hidden. The caller must make
        /// sure mCollapseHandle is not null.
        /// </summary>
        private bool ShouldShowChildFitting(ChildFittingRec rec)
        {
            if (!this.mCollapseHandle.IsCollapsed)
                return true;

            if (rec.Port.Connected)
                return true;

            return false;
        }

        /// <summary>
        /// One decision row: its text, its port and the decision value the port stands for. It is a
        /// struct, but the text box and port are shared references, so changes made through a copy
        /// reach the real shapes.
        /// </summary>
        private struct ChildFittingRec
        {
            public GoText TextBox;
            public ConnectionPort Port;
            public string DecisionValue;
        }

        /// <summary>
        /// Starts from the theme's general colours and switches to the parent block's header or
        /// body colours for those fitting types. Other fitting types, or a row without a
        /// CustomConnectionBlock parent, keep the theme colours.
        /// </summary>
        private void GetColors(out Color backColor, out Color textColor)
        {
            backColor = ThemeService.GeneralBackgroundColor;
            textColor = ThemeService.GeneralTextColor;

            var customConnectionBlock = this.ParentNode as CustomConnectionBlock;
            if (customConnectionBlock != null)
            {
                switch (this.Fitting.FittingType)
                {
                    case FittingType.Header:
                        backColor = customConnectionBlock.HeaderColor;
                        textColor = customConnectionBlock.HeaderSubTextColor;
                        break;

                    case FittingType.Body:
                        backColor = customConnectionBlock.BodyColor;
                        textColor = customConnectionBlock.BodyTextColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads only static fields, which skips the enum's instance value field and leaves one
        /// name per enum member, in the order reflection returns them. Example: enum with members A
        /// and B gives ["A", "B"].
        /// </summary>
        private string[] GetEnumNamesDeclarationOrder(Type enumType)
        {
            FieldInfo[] fieldInfos = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            var names = new string[fieldInfos.Length];

            for (int i = 0; i < fieldInfos.Length; i++)
                names[i] = fieldInfos[i].Name;

            return names;
        }

        /// <summary>
        /// A cast exists when the host reports a cast type for the default member's name. With no
        /// default member there is nothing to cast.
        /// </summary>
        private bool IsTypeCast()
        {
            var default1 = this.DefaultMemberInfo;
            if (default1 == null)
                return false;
            var defaultName = default1.Name;
            return this.ConnectableHost.GetCastType(defaultName) != null;
        }

        /// <summary>
        /// Checks the members on the far end of every incoming and outgoing automation link and
        /// returns true at the first sensitive one. It uses the port's own member, or the host's
        /// member when the port has none. Links that are not AutomationLink are skipped.
        /// </summary>
        protected bool IsSensitiveAdjacent()
        {
            GoNodeLinkEnumerator enumerator = this.SourceLinks;
            using (enumerator)
            {
                while (enumerator.MoveNext())
                {
                    IGoLink link = enumerator.Current;
                    var automationLink = link as AutomationLink;
                    if (automationLink != null)
                    {
                        var memberInfo = automationLink.SourcePort.MemberInfo ?? automationLink.SourcePort.ConnectableHost.MemberInfo;

                        if (this.mSensitiveDataService.IsSensitive(automationLink.SourcePort.ConnectableHost.GetUniqueId(),
                                                              memberInfo))
                        {
                            return true;
                        }
                    }
                }
            }

            enumerator = this.DestinationLinks;
            foreach (IGoLink link in enumerator)
            {
                var automationLink = link as AutomationLink;
                if (automationLink != null)
                {
                    var memberInfo = automationLink.TargetPort.MemberInfo ?? automationLink.TargetPort.ConnectableHost.MemberInfo;

                    if (this.mSensitiveDataService.IsSensitive(automationLink.TargetPort.ConnectableHost.GetUniqueId(),
                                                              memberInfo))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }



        /// <summary>
        /// Measures the widest visible decision row from the block's left edge, including handle,
        /// buffer, indent, text and a column. If the row is not Expandable it returns 0, and with
        /// no visible rows it returns the handle width plus the buffer.
        /// </summary>
        protected float GetMaxChildFittingWidth()
        {
            var maxWidth = 0f;

            if (this.Expandable)
            {
                maxWidth += this.mCollapseHandle.Width + COLLAPSE_HANDLE_BUFFER;
                foreach (ChildFittingRec rec in mChildFittings)
                {
                    if (!ShouldShowChildFitting(rec))
                        continue;

                    string tempText;
                    tempText = rec.TextBox.Text;
                    // Collapsed rows have empty text, so the decision value is put in just for
                    // measuring and the old text is put back afterwards.
                    rec.TextBox.Text = rec.DecisionValue;
                    float currentWidth = (mCollapseHandle.Right - mRect.Left) + COLLAPSE_HANDLE_BUFFER + FittingIndent + rec.TextBox.Width + ColumnWidth;
                    
                    if (currentWidth > maxWidth)
                        maxWidth = currentWidth;

                    rec.TextBox.Text = tempText;
                }
            }

            return maxWidth;
        }

        /// <summary>
        /// Works out the decision labels for the out port. A bool gives "True" and "False", an enum
        /// gives its member names, and an event host with other sources gives the host component's
        /// full name followed by each other source. Components the index cannot find are skipped,
        /// so an event can have fewer rows than sources.
        /// </summary>
        protected string[] GetChildFittingNames()
        {
            if (this is ImageFittingBlock)
                return new string[] {};

            if (mOutPort.PortStyle != ConnectionPortStyle.Data)
                return new string[] {};

            ArrayList childFittingNames = new ArrayList();

            if (mOutPort.DataType == typeof (bool))
            {
                childFittingNames.Add("True");
                childFittingNames.Add("False");
            }
            else if (mOutPort.DataType.IsEnum)
            {
                childFittingNames.AddRange(GetEnumNamesDeclarationOrder(mOutPort.DataType));
            }
            else if (ConnectableHost is ConnectableEvent)
            {
                ConnectableEvent thisEventHost = ConnectableHost as ConnectableEvent;

                if (thisEventHost.OtherEventSourceIds.Count > 0)
                {
                    IComponentIndexService indexService = mServiceProvider.GetService<IComponentIndexService>(true);
                    IComponent component = indexService.GetInstance(ConnectableHost.InstanceUniqueId);

                    if (component != null)
                    {
                        string name;
                        var type = component as ComponentTypeInfo;
                        if (type != null)
                        {
                            name = type.FullName;
                        }
                        else
                        {
                            // Components that are not ComponentTypeInfo supply their name through
                            // the extended FullName property, defaulting to an empty string.
                            name = (string) component.GetValue(ExtendedProperty.FullName, string.Empty);
                        }

                        childFittingNames.Add(name);
                    }

                    foreach (string id in thisEventHost.OtherEventSourceIds)
                    {
                        var otherComponent = indexService.GetInstance(new ComponentIdentity(id));
                        if (otherComponent != null)
                        {
                            string name;
                            var type = otherComponent as ComponentTypeInfo;
                            if (type != null)
                            {
                                name = type.FullName;
                            }
                            else
                            {
                                name = (string)otherComponent.GetValue(ExtendedProperty.FullName, string.Empty);
                            }

                            childFittingNames.Add(name);
                        }
                    }
                }
            }

            return (string[]) childFittingNames.ToArray(typeof (string));
        }

        /// <summary>
        /// Records a cast for the default member on the host, then rebuilds and lays out the row so
        /// ports and decision rows match the new type. It does nothing when there is no default
        /// member.
        /// </summary>
        protected virtual void ChangeType(Type newType)
        {
            if (this.DefaultMemberInfo == null)
            {
                return;
            }

            this.ConnectableHost.ApplyTypeCast(this.DefaultMemberInfo.Name, newType);
            this.RefreshFitting();
        }

        protected virtual void ResetType()
        {
            this.ConnectableHost.RemoveTypeCast(this.DefaultMemberInfo.Name);
            RefreshFitting();
        }

        /// <summary>
        /// Order matters: child rows are rebuilt first, then this row is measured and placed, then
        /// the parent block re-flows around the new size. ConnectionBlock must be set, that is, the
        /// row must sit inside a CustomConnectionBlock.
        /// </summary>
        public virtual void RefreshFitting()
        {
            this.UpdateChildFittings();
            this.Layout();
            this.ConnectionBlock.Layout();
        }

        public virtual void SetDisplayName(string displayName)
        {
            Label.Text = displayName;
        }

        /// <summary>
        /// All three arguments are required. The row label comes from the out member name, then the
        /// in member name overrides it, and a non-empty DisplayName overrides both. Example: out
        /// member Result, in member Value, no display name gives the label Value.
        /// </summary>
        public virtual void Initialize(BaseFitting fitting, 
                                       IConnectableHost connectableHost,
                                       IServiceProvider serviceProvider)
        {
            if (fitting == null)
                throw new ArgumentNullException("fitting");

            if (connectableHost == null)
                throw new ArgumentNullException("connectableHost");

            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            this.mFitting = fitting;
            this.mConnectableHost = connectableHost;
            this.mServiceProvider = serviceProvider;
            this.ThemeService = mServiceProvider.GetService<IAutomationThemeService>(true);
            this.mSensitiveDataService = serviceProvider.GetService<ISensitiveDataService>(true);
            this.mAutomationUiBridgeService = this.mServiceProvider.GetService<IAutomationUIBridge>(true);
            // Read-only state is looked up once, using the host's parent id, and later used to
            // disable editing menus.
            this.mIsDesignerReadOnly = this.mAutomationUiBridgeService.IsDesignerReadOnly(this.ConnectableHost.UniqueId.ParentId);

            this.mInMemberInfo = fitting.InMember;
            this.mOutMemberInfo = fitting.OutMember;
            // Watch is hidden here and is only shown through the context menu that GetMenu builds.
            this.mAddWatchMenuItem.Visible = false;

            if ((fitting.OutMember != null) && (!fitting.HideOutPort))
            {
                mOutPort = new ConnectionPort(false, fitting.OutMember, fitting.OutComponentId, mServiceProvider);
                var property = fitting.OutMember as PropertyInfo;
                if (property != null)
                {
                    mOutPort.Tooltip = property.PropertyType.FullName;
                }
                Add(mOutPort);

                if (String.IsNullOrEmpty(fitting.DisplayName))
                {
                    mText = (fitting.OutMember != null) ? fitting.OutMember.Name : null;
                    Label.Text = mText;
                }
            }

            if ((fitting.InMember != null) && (!fitting.HideInPort))
            {
                mInPort = new ConnectionPort(true, fitting.InMember, fitting.InComponentId, mServiceProvider);
                var property = fitting.InMember as PropertyInfo;
                if (property != null)
                {
                    mInPort.Tooltip = property.PropertyType.FullName;
                }
                Add(mInPort);

                if (String.IsNullOrEmpty(fitting.DisplayName))
                {
                    mText = (fitting.InMember != null) ? fitting.InMember.Name : null;
                    Label.Text = this.mText;
                }
            }

            if (!String.IsNullOrEmpty(fitting.DisplayName))
            {
                mText = fitting.DisplayName;
                Label.Text = mText;
            }

            // Must run before Layout, because Layout adds the collapse handle that this call
            // creates and places the child rows it builds.
            this.UpdateChildFittings();

            // Only non-execution fittings get the lock image. They start as sensitive with the
            // sensitive back colour; UpdateSensitivity then returns them to normal colours and a
            // zero-width lock when the service says the member is not sensitive.
            if (!(mFitting is ExecutionFitting))
            {
                var bmp = ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.ConnectionBlocks.Lock.bmp") as Bitmap;

                this.mLockImage = new GoImage();
                bmp = ImageHelper.MakeTransparent(bmp);
                this.mLockImage.Image = bmp;
                this.mLockImage.Editable = false;
                this.mLockImage.Reshapable = false;
                this.mLockImage.Resizable = false;
                this.mLockImage.DragsNode = true;
                this.mLockImage.Selectable = false;
                this.mLockImage.AutoRescales = false;
                this.Add(mLockImage);
                this.mLockImageWidth = this.mLockImage.Width;
                this.mIsSensitive = true;
                this.mBackColor = ThemeService.SensitiveDataBodyColor;
                this.UpdateSensitivity();
            }

            this.Layout();
        }

        /// <summary>
        /// Rebuilds everything that depends on Expandable. It swaps the collapse handle for a new
        /// one, moving the event handlers over so the old handle no longer triggers layout, and
        /// replaces all decision rows. When not expandable it removes the handle and rows. The
        /// style is applied again at the end so new text boxes pick up the current colours.
        /// </summary>
        private void UpdateChildFittings()
        {
            if (Expandable)
            {
                if (this.mCollapseHandle != null)
                {
                    this.mCollapseHandle.Collapsed -= mCollapseHandle_Collapsed;
                    this.mCollapseHandle.Expanded -= mCollapseHandle_Expanded;
                    this.mCollapseHandle.Parent?.Remove(mCollapseHandle);
                }

                mCollapseHandle = new FittingCollapseHandle(this.ServiceProvider);
                mCollapseHandle.Collapsed += mCollapseHandle_Collapsed;
                mCollapseHandle.Expanded += mCollapseHandle_Expanded;

                foreach (ChildFittingRec oldRec in this.mChildFittings)
                {
                    oldRec.TextBox.Parent?.Remove(oldRec.TextBox);
                    oldRec.Port.Parent?.Remove(oldRec.Port);
                }

                mChildFittings.Clear();
                String[] childFittingNames = GetChildFittingNames();

                // For each, create child fittings
                foreach (String childFittingName in childFittingNames)
                {
                    ChildFittingRec rec;
                    rec = new ChildFittingRec();
                    rec.DecisionValue = childFittingName;
                    rec.TextBox = new GoText();
                    rec.TextBox.Font = new Font(ThemeService.Font, ThemeService.FittingFontSize);
                    rec.TextBox.Text = childFittingName;
                    rec.TextBox.DragsNode = true;
                    rec.TextBox.Selectable = false;
                    // Expandable implies an out port, so mOutPort is non-null here. Inserting
                    // before it places each new text and port ahead of the out port in the group's
                    // child order.
                    this.InsertBefore(mOutPort, rec.TextBox);


                    // Each port is keyed by the out member name plus its decision value, which
                    // GetDecisionPort and GetDecisionPorts later return.
                    rec.Port = new DecisionEventPort(OutMemberInfo.Name, childFittingName, mServiceProvider);
                    rec.Port.IsConnectable = true;
                    this.InsertBefore(mOutPort, rec.Port);

                    mChildFittings.Add(rec);
                }
            }
            else
            {
                if (this.mCollapseHandle != null)
                {
                    this.mCollapseHandle.Collapsed -= mCollapseHandle_Collapsed;
                    this.mCollapseHandle.Expanded -= mCollapseHandle_Expanded;
                    this.mCollapseHandle.Parent.Remove(mCollapseHandle);
                    mCollapseHandle = null;
                }

                foreach (ChildFittingRec rec in this.mChildFittings)
                {
                    rec.TextBox.Parent.Remove(rec.TextBox);
                    rec.Port.Parent.Remove(rec.Port);
                }

                this.mChildFittings.Clear();
            }

            UpdateStyle();
        }

        /// <summary>
        /// Switches between the sensitive back colour with a full-width lock and the normal colours
        /// with a zero-width lock. It relies on mLockImage created in Initialize.
        /// </summary>
        protected virtual void RefreshSensitiveAppearance()
        {
            if (this.mIsSensitive)
            {
                this.mBackColor = ThemeService.SensitiveDataBodyColor;
                this.mLockImage.Width = this.mLockImageWidth;
            }
            else
            {
                Color backColor;
                Color textColor;
                this.GetColors(out backColor, out textColor);
                this.mBackColor = backColor;
                this.mLockImage.Width = 0;
            }
        }

        /// <summary>
        /// Picks which member to ask the sensitive data service about and applies the answer. It
        /// returns true only when the sensitive state changed. With no service every row counts as
        /// sensitive.
        /// </summary>
        public virtual bool UpdateSensitivity()
        {
            MemberInfo memberInfo = null;
            bool memberResolved = false;

            // check if its the entry point
            if (this.ConnectableHost.InstanceType == typeof(Automator))
            {
                var method = this.ConnectableHost.MemberInfo as DynamicMethodInfo;
                if (method != null && method.Name == "_EntryPointExecute")
                {
                    memberInfo = this.DefaultMemberInfo;
                    memberResolved = true;
                }
            }

            if (!memberResolved)
            {
                if (this.ConnectableHost is ConnectableMethod)
                {
                    memberInfo = this.DefaultMemberInfo;
                }
                else
                {
                    if (this.ConnectableHost.InstanceType == typeof(LabelHost))
                    {
                        var method = this.ConnectableHost.MemberInfo as DynamicMethodInfo;
                        if (method != null && method.Name == LabelHost.METHOD_NAME)
                        {
                            memberInfo = this.DefaultMemberInfo;
                            memberResolved = true;
                        }
                    }

                    // For other hosts the member is looked up by matching the default member's
                    // name among the host's members; if nothing matches, memberInfo stays null and
                    // is passed to the service as null.
                    if (!memberResolved && this.ConnectableHost.MemberInfos.Length >= 1)
                    {
                        if (!string.IsNullOrEmpty(DefaultMemberInfo?.Name))
                        {
                            memberInfo =
                                this.ConnectableHost.MemberInfos.FirstOrDefault(
                                    info => info?.Name == DefaultMemberInfo.Name);
                        }
                    }
                }
            }

            bool isSensitive = this.mSensitiveDataService == null ||
                               this.mSensitiveDataService.IsSensitive(this.ConnectableHost.GetUniqueId(),
                                                                     memberInfo);

            if (this.mIsSensitive == isSensitive)
                return false;

            this.mIsSensitive = isSensitive;
            this.RefreshSensitiveAppearance();
            return true;
        }

        /// <summary>
        /// The width is label plus two columns plus padding on both sides, unless a decision row
        /// needs more. Example: label 60, column 10, padding 4 gives 88; if the widest child is
        /// 120, the result is 120 + 26 = 146.
        /// </summary>
        public override float GetBestWidth()
        {
            float bestWidth;

            // Layout this one
            bestWidth = Label.Width + (ColumnWidth * 2) + (ThemeService.GeneralPadding * 2);

            float maxChildFittingWidth = GetMaxChildFittingWidth();
            if (maxChildFittingWidth > bestWidth)
            {
                bestWidth = maxChildFittingWidth + CHILD_FITTING_BUFFER;
            }
            return bestWidth;
        }

        /// <summary>
        /// The label starts one column in from the left edge, pulled back by the border width.
        /// </summary>
        protected float GetLabelLeft()
        {
            return (mRect.Left + ColumnWidth - ThemeService.GeneralBorderWidth);
        }

        public override void Layout()
        {
            Layout(GetBestWidth());
        }

        /// <summary>
        /// Sizes the row to the given width and label height, centres each port vertically when the
        /// label is taller, then places the lock, handle and child rows. A collapsed row is left
        /// untouched. Example: row height 20 and port height 8 puts the port top at rect top + 6.
        /// </summary>
        public override void Layout(float width)
        {
            if (this.mCollapsed)
                return;

            mRect.SetSizeKeepingLocation(new SizeF(width, Label.Height));
            Label.Top = mRect.Top;

            if (mInPort != null)
            {
                if (Label.Height > mInPort.Height)
                {
                    mInPort.Top = mRect.Top + (mRect.Height - mInPort.Height)/2;
                }
                else
                {
                    mInPort.Top = mRect.Top;
                }

                mInPort.Left = mRect.Left + LeftPortMargin;
            }

            Label.Left = GetLabelLeft();
            if (this.mLockImage != null)
            {
                this.mLockImage.Left = Label.Left - this.mLockImageWidth - LOCK_IMAGE_HORIZONTAL_OFFSET;
                this.mLockImage.Top = Label.Top + LOCK_IMAGE_VERTICAL_OFFSET;
            }

            if (mOutPort == null)
            {
                // Without an out port the label may run to the block's right edge; with one it
                // stops at the port's left edge, as set at the end.
                this.mMaximumEditorWidth = this.Right - this.Label.Left;
                return;
            }
            
            if (Label.Height > mOutPort.Height)
            {
                mOutPort.Top = mRect.Top + (mRect.Height - mOutPort.Height)/2;
            }
            else
            {
                mOutPort.Top = mRect.Top;
            }
            
            mOutPort.Right = mRect.Right - RightPortMargin;

            if (Expandable)
            {
                // The handle is added on every layout, centred on the out port and placed where
                // the label would start. The label then moves to the right of the handle, and the
                // row grows if the handle reaches lower than the label.
                Add(mCollapseHandle);
                mCollapseHandle.Center = mOutPort.Center;
                mCollapseHandle.Left = GetLabelLeft();

                Label.Left = mCollapseHandle.Right + COLLAPSE_HANDLE_BUFFER;

                if (mRect.Height < mCollapseHandle.Bottom - mRect.Top)
                {
                    mRect.Height = mCollapseHandle.Bottom - mRect.Top;
                }

                LayoutChildFittings();
            }

            this.mMaximumEditorWidth = mOutPort.Left - Label.Left;
        }

        /// <summary>
        /// Folds the whole row onto its top-left corner: it hides the shapes and links, clears and
        /// zero-widths the label and lock, and stacks ports, handle and child rows at one point.
        /// The row ends up as wide as its widest port. Expand undoes this, and Layout does nothing
        /// while mCollapsed is set.
        /// </summary>
        public virtual void Collapse()
        {
            mRect.Position = Position;

            Hide();
            HideLinks();
            Label.Text = "";
            Label.Top = mRect.Top;
            Label.Width = 0;

            if (this.mLockImage != null)
                this.mLockImage.Width = 0f;

            float maxWidth = 0f;
            if (mInPort != null)
            {
                mInPort.Position = mRect.Position;
                
                if (mInPort.Width > maxWidth)
                    maxWidth = mInPort.Width;
            }

            if (mOutPort != null)
            {
                mOutPort.Position = mRect.Position;
                
                if (mOutPort.Width > maxWidth)
                    maxWidth = mOutPort.Width;
            }

            if (mCollapseHandle != null)
            {
                mCollapseHandle.Position = mRect.Position;

                foreach (ChildFittingRec rec in mChildFittings)
                    CollapseChildFitting(rec);
            }

            mRect.Width = maxWidth;
            mRect.Height = Label.Bottom - mRect.Top;
            this.mCollapsed = true;
        }

        /// <summary>
        /// Puts back the stored label text and visibility. The lock width comes back only when the
        /// row is sensitive, since a non-sensitive row keeps a zero-width lock.
        /// </summary>
        public virtual void Expand()
        {
            LayoutChildFittings();

            Label.Text = this.mText;
            Show();
            ShowLinks();

            this.mCollapsed = false;
            if (this.mIsSensitive)
            {
                this.mLockImage.Width = this.mLockImageWidth;
            }
        }

        /// <summary>
        /// Hides every link on the in port, the out port and all decision ports. ShowLinks is its
        /// counterpart, but it only reveals links whose two ends are visible.
        /// </summary>
        public void HideLinks()
        {
            if (mInPort != null)
            {
                foreach (GoLink link in mInPort.Links)
                {
                    link.Visible = false;
                }
            }
            
            if (mOutPort != null)
            {
                foreach (GoLink link in mOutPort.Links)
                {
                    link.Visible = false;
                }
            }

            HideDecisionLinks();
        }

        public void ShowLinks()
        {
            if (mInPort != null)
            {
                foreach (GoLink link in mInPort.Links)
                {
                    ShowLink(link);
                }
            }

            if (mOutPort != null)
            {
                foreach (GoLink link in mOutPort.Links)
                {
                    ShowLink(link);
                }
            }

            ShowDecisionLinks();
        }

        /// <summary>
        /// Finds a decision port by value without regard to case, so "true" matches the "True" row.
        /// It returns null when the row has no such decision.
        /// </summary>
        public DecisionEventPort GetDecisionPort(string decisionValue)
        {
            foreach (ChildFittingRec rec in mChildFittings)
            {
                if (rec.Port is DecisionEventPort)
                {
                    if (rec.DecisionValue.Equals(decisionValue, StringComparison.OrdinalIgnoreCase))
                    {
                        return rec.Port as DecisionEventPort;
                    }
                }
            }
            return null;
        }

        public IEnumerable<IDecisionEventPort> GetDecisionPorts()
        {
            List<IDecisionEventPort> ports = new List<IDecisionEventPort>();
            foreach (ChildFittingRec rec in mChildFittings)
            {
                if (rec.Port is IDecisionEventPort)
                {
                    ports.Add(rec.Port as IDecisionEventPort);
                }
            }
            return ports;
        }

        /// <summary>
        /// After the base paint, it draws a bracket of the theme text colour: one horizontal line
        /// from the handle's centre to 3 pixels left of each visible child row, plus one vertical
        /// line from the handle's bottom down to the last visible row.
        /// </summary>
        public override void Paint(Graphics g, GoView view)
        {
            base.Paint(g, view);

            if (mCollapseHandle != null)
            {
                // Draw lines from handle to ends of visible children
                bool hasVisibleChildren = false;

                Pen pen = new Pen(ThemeService.GeneralTextColor);
                pen.DashStyle = DashStyle.Solid;
                float handleCenterX = mCollapseHandle.Center.X;

                PointF endPoint = PointF.Empty;
                foreach (ChildFittingRec rec in mChildFittings)
                {
                    if (ShouldShowChildFitting(rec))
                    {
                        hasVisibleChildren = true;
                        endPoint = new PointF(handleCenterX, rec.TextBox.Center.Y);
                        PointF otherEnd = new PointF(rec.TextBox.Left - 3, rec.TextBox.Center.Y);
                        g.DrawLine(pen, endPoint, otherEnd);
                    }
                }

                if (hasVisibleChildren)
                {
                    g.DrawLine(pen, new PointF(endPoint.X, mCollapseHandle.Bottom), endPoint);
                }
            }
        }

        /// <summary>
        /// Captures the current back colour so later theme changes in design mode keep showing it.
        /// </summary>
        public void Freeze()
        {
            this.mFreezable = true;
            this.mDefaultBackColor = BackColor;
        }

        #region Collapse/Expand Events

        /// <summary>
        /// Changing the handle's state changes which decision rows show, so the parent block,
        /// either kind, is laid out again, which re-measures this row.
        /// </summary>
        private void mCollapseHandle_Collapsed(object sender, CancelEventArgs e)
        {
            if (ParentNode is ConnectionBlock)
            {
                ((ConnectionBlock)ParentNode).Layout();
            }
            else if (ParentNode is CustomConnectionBlock)
            {
                ((CustomConnectionBlock)ParentNode).Layout();
            }
        }

        private void mCollapseHandle_Expanded(object sender, CancelEventArgs e)
        {
            if (ParentNode is ConnectionBlock)
            {
                ((ConnectionBlock)ParentNode).Layout();
            }
            else if (ParentNode is CustomConnectionBlock)
            {
                ((CustomConnectionBlock)ParentNode).Layout();
            }
        }

        #endregion // #region Collapse/Expand Events

        #region ICustomSerialization Members

        /// <summary>
        /// Only expandable rows are saved: the element carries a Collapsed attribute holding the
        /// handle state as the text True or False. Other rows return null.
        /// </summary>
        public XmlElement Serialize(System.Xml.XmlDocument document, string name, IServiceProvider serviceProvider)
        {
            if (!this.Expandable)
                return null;

            XmlElement el = document.CreateElement(name);

            var attrib = document.CreateAttribute(COLLAPSED);
            attrib.Value = mCollapseHandle.IsCollapsed.ToString();
            el.Attributes.Append(attrib);

            return el;
        }

        /// <summary>
        /// Applies a saved Collapsed attribute to the handle and ignores it when there is no
        /// handle, so it must run after Initialize has built the handle. Convert.ToBoolean throws
        /// on text other than a boolean string.
        /// </summary>
        public void Deserialize(System.Xml.XPath.XPathNavigator navigator, IServiceProvider serviceProvider)
        {
            var attribValue = SerializationHelper.GetAttributeValue(navigator, COLLAPSED, null);
            if (attribValue != null)
            {
                var collapsedValue = Convert.ToBoolean(attribValue);
                if (this.mCollapseHandle != null)
                {
                    this.mCollapseHandle.SetCollapsedState(collapsedValue);
                }
            }
        }
        #endregion // ICustomSerialization Members

        #region IPostLinkDeserialization Members
        
        /// <summary>
        /// Runs after links are restored. Since a collapsed handle still shows connected rows, the
        /// parent must be laid out again once the links exist.
        /// </summary>
        public virtual void OnLinksDeserialized()
        {
            if (mCollapseHandle != null)
            {

                if (ParentNode is ConnectionBlock)
                {
                    ((ConnectionBlock)ParentNode).Layout();
                }
                else if (ParentNode is CustomConnectionBlock)
                {
                    ((CustomConnectionBlock)ParentNode).Layout();
                }
            }
        }

        #endregion // IPostLinkDeserialization Members

        #region IStyleable Members

        /// <summary>
        /// Border, fill and gradient all use one colour with zero border width, so the row draws as
        /// a flat band. Child row text copies the label colour, and the out port restyles itself.
        /// </summary>
        public virtual void UpdateStyle()
        {
            base.UpdateBaseStyle(ThemeService);

            Font labelFont = ThemeService.GetFont(ThemeService.FittingFontSize);

            Color backColor;
            Color textColor;
            GetColors(out backColor, out textColor);

            if (mFreezable && ThemeService.Mode == ThemeMode.Design)
            {
                backColor = mDefaultBackColor;
            }

            BorderColor = backColor;
            BorderWidth = 0;
            BackColor = backColor;
            GradientColor = backColor;

            base.Label.Font = labelFont;
            base.Label.TextColor = textColor;

            foreach (ChildFittingRec rec in this.mChildFittings)
            {
                rec.TextBox.TextColor = Label.TextColor;
            }

            if (this.mOutPort != null)
            {
                this.mOutPort.UpdateStyle();
            }
        }

        #endregion // IStyleable Members

        #region IContextMenuProvider Members

        /// <summary>
        /// Builds the context menu. Watch appears for property members, except on a method host
        /// whose out member is not a property. Property rows also get Manage properties (an
        /// editable properties host with more than one prototype) and an Advanced group with reset
        /// and Treat as items. In a read-only designer the Advanced group is shown but disabled.
        /// </summary>
        public virtual GoContextMenuStrip GetMenu(AutomationDesignerControl view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            var menu = new GoContextMenuStrip(view);

            if (mFitting.InMember is PropertyInfo || mFitting.OutMember is PropertyInfo)
            {
                if (!(this.ConnectableHost is ConnectableMethod) || mFitting.OutMember is PropertyInfo)
                    menu.Add(mAddWatchMenuItem);
            }

            if (this.DefaultMemberInfo is PropertyInfo)
            {
                ToolStripMenuItem advMenu;

                if (!mIsDesignerReadOnly && this.ConnectableHost is ConnectableProperties && this.ConnectableHost.MemberPrototypes.Length > 1)
                {
                    var managePropertiesMenuItem = new ToolStripMenuItem("Manage properties", null,
                                                                        ManageProperties_Click);
                    menu.Add(managePropertiesMenuItem);
                    menu.Add(new GoToolStripSeparator());
                }

                advMenu = new ToolStripMenuItem("Advanced");
                menu.AddGroupItem(advMenu);

                if (mIsDesignerReadOnly)
                {
                    advMenu.Enabled = false;
                }
                else
                {
                    // Mutable members are labelled by their alias name in menu text, other members
                    // by their real name.
                    var fieldName = (this.DefaultMemberInfo is IMutableMember)
                                        ? ((IMutableMember) this.DefaultMemberInfo).AliasName
                                        : this.DefaultMemberInfo.Name;

                    if (IsTypeCast())
                    {
                        var resetMenu = new ToolStripMenuItem("Reset type for \"" + fieldName + "\"", null,
                                                             ResetType_Click);
                        advMenu.DropDownItems.Add(resetMenu);
                    }

                    var treatAsMenu = new ToolStripMenuItem("Treat \"" + fieldName + "\" as");
                    var dropDown = treatAsMenu.DropDown as ToolStripDropDownMenu;
                    if (dropDown != null)
                    {
                        dropDown.ShowImageMargin = false;
                    }
                    advMenu.DropDownItems.Add(treatAsMenu);

                    {
                        ToolStripMenuItem item;
                        item = new ToolStripMenuItem("Pick type...", null, TreatAsPickType_Click);
                        treatAsMenu.DropDownItems.Add(item);
                        item = new ToolStripMenuItem("String", null, TreatAsSpecificType_Click);
                        // Each fixed choice stores its target type in Tag, which
                        // TreatAsSpecificType_Click reads back and passes to ChangeType.
                        item.Tag = typeof (String);
                        treatAsMenu.DropDownItems.Add(item);
                        item = new ToolStripMenuItem("Boolean", null, TreatAsSpecificType_Click);
                        item.Tag = typeof (Boolean);
                        treatAsMenu.DropDownItems.Add(item);
                        item = new ToolStripMenuItem("Integer", null, TreatAsSpecificType_Click);
                        item.Tag = typeof (Int32);
                        treatAsMenu.DropDownItems.Add(item);
                    }
                }
            }


            return menu;
        }

        private void ManageProperties_Click(object sender, EventArgs e)
        {
            this.ConnectionBlock.ManageProperties();
        }

        public virtual void OnShow()
        {
            
        }

        private void TreatAsSpecificType_Click(object sender, EventArgs e)
        {
            var menuItem = sender as ToolStripMenuItem;
            ChangeType((Type) menuItem.Tag);
        }

        private void TreatAsPickType_Click(object sender, EventArgs e)
        {
            // A null result from the pick window means nothing was chosen, and the type stays as
            // it is.
            var type = mAutomationUiBridgeService.ShowPickTypeWindow();
            if (type != null)
                ChangeType(type);
        }

        private void ResetType_Click(object sender, EventArgs e)
        {
            ResetType();
        }

        private void AddWatchMenuItem_Click(object sender, EventArgs e)
        {
        }

        #endregion // IContextMenuProvider Members

        #region IConnectableFitting Members

        /// <summary>
        /// A row without an in port yields an empty sequence instead of null; every link on the
        /// port is cast to IAutomationLink.
        /// </summary>
        public IEnumerable<IAutomationLink> InputLinks
        {
            get
            {
                if (this.InPort == null)
                {
                    return Array.Empty<IAutomationLink>();
                }

                return this.ConcreteInPort.Links.Cast<IAutomationLink>();
            }
        }

        public IEnumerable<IAutomationLink> OutputLinks
        {
            get
            {
                if (this.OutPort == null)
                {
                    return Array.Empty<IAutomationLink>();
                }

                return this.ConcreteOutPort.Links.Cast<IAutomationLink>();
            }
        }

        public virtual string DefaultMemberName
        {
            get
            {
                return this.DefaultMemberInfo?.Name;
            }
        }

        /// <summary>
        /// Entry and exit point blocks always report both ports, whatever ports were created,
        /// because their connections are drawn through this row.
        /// </summary>
        public bool HasInPort
        {
            get
            {
                if (this.ConnectionBlock.ConnectableHost.InstanceType == typeof (EntryPoint) ||
                    this.ConnectionBlock.ConnectableHost.InstanceType == typeof (ExitPoint))
                {
                    // we return true even though the fitting block is not visible since its required for rendering conenctions
                    return true;
                }
                return this.InPort != null;
            }
        }

        public bool HasOutPort
        {
            get
            {
                if (this.ConnectionBlock.ConnectableHost.InstanceType == typeof (EntryPoint) ||
                    this.ConnectionBlock.ConnectableHost.InstanceType == typeof (ExitPoint))
                {
                    // we return true even though the fitting block is not visible since its required for rendering conenctions
                    return true;
                }
                return this.OutPort != null;
            }
        }

        #endregion // IConnectableFitting Members

        #region IEvaluationFitting Members

        public virtual string EvaluationMemberName
        {
            get
            {
                return ActualText;
            }
        }

        /// <summary>
        /// A DataFitting can opt out through SuppressDebugEvaluation, and editable fittings never
        /// evaluate. Any other fitting, including a DataFitting that does not opt out, can be
        /// evaluated when it has a default member.
        /// </summary>
        public virtual bool CanEvaluate
        {
            get
            {
                switch (this.Fitting)
                {
                    case DataFitting dataFitting:
                        if (dataFitting.SuppressDebugEvaluation)
                        {
                            return false;
                        }
                        break;

                    case EditableFitting _:
                        return false;
                }

                // All other fittings support design-time evaluations
                return this.DefaultMemberInfo != null;
            }
        }

        /// <summary>
        /// Prefers the in port's data type and falls back to the out port's; null when the row has
        /// neither.
        /// </summary>
        public virtual Type EvaluationDataType
        {
            get
            {
                if (this.InPort != null)
                {
                    return this.InPort.DataType;
                }

                if (this.OutPort != null)
                {
                    return this.OutPort.DataType;
                }

                return null;
            }
        }

        public IEvaluationBlock EvaluationBlock
        {
            get
            {
                return ConnectionBlock;
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins; a method host is split into result or
        /// parameter by asking whether the default member is its result. Anything unmatched is
        /// treated as a property.
        /// </summary>
        public EvaluationFittingType EvaluationFittingType
        {
            get
            {
                if (this.ConnectionBlock.ConnectableHost is ConnectableEvent)
                {
                    return EvaluationFittingType.EventArg;
                }

                if (this.ConnectionBlock.ConnectableHost is EntryPoint)
                {
                    return EvaluationFittingType.EntryPointParam;
                }

                if (this.ConnectionBlock.ConnectableHost is ExitPoint)
                {
                    return EvaluationFittingType.ExitPointParam;
                }

                if (this.ConnectionBlock.ConnectableHost is LabelHost)
                {
                    return EvaluationFittingType.LabelParam;
                }

                if (this.ConnectionBlock.ConnectableHost is JumpHost)
                {
                    return EvaluationFittingType.JumpParam;
                }

                if (this.ConnectionBlock.ConnectableHost is ConnectableMethod method)
                {
                    if (method.IsResultMember(DefaultMemberInfo))
                    {
                        return EvaluationFittingType.MethodResult;
                    }

                    return EvaluationFittingType.MethodParam;
                }

                return EvaluationFittingType.Property;
            }
        }

        public EvaluationState EvaluationState
        {
            get { return EvaluationResult?.State ?? EvaluationState.None; }
        }

        public EvaluationResult EvaluationResult { get; protected set; }

        public PropertyInfo EvaluationMemberInfo
        {
            get
            {
                return DefaultMemberInfo as PropertyInfo;
            }
        }

        public IAutomator Automator
        {
            get
            {
                return this.AutomationDocument?.Automator;
            }
        }

        /// <summary>
        /// Drops any earlier result and shows placeholder text in the evaluating colour until
        /// DisplayEvaluation arrives.
        /// </summary>
        public void BeginEvaluation()
        {
            EvaluationResult = null;
            SetEvalInfo("Evaluating...", ThemeService.DebugEvaluatingTextColor, String.Empty);
        }

        /// <summary>
        /// Sensitive rows, and rows linked to a sensitive member, show only the hidden marker.
        /// Otherwise evaluated values, and values whose control is not created, show their
        /// description, and any other state shows the row's normal text. Details go into the
        /// tooltip.
        /// </summary>
        public virtual void DisplayEvaluation(EvaluationResult evalResult)
        {
            EvaluationResult = evalResult;

            Color textColor = GetEvalTextColor();
            if (mIsSensitive || IsSensitiveAdjacent())
            {
                SetEvalInfo(FittingBlock.HIDDEN_DEBUG_TEXT, textColor, String.Empty);
                this.InvalidateViews();
                return;
            }
            string text;
            if (EvaluationResult?.State == EvaluationState.Evaluated 
                || EvaluationResult?.State == EvaluationState.ControlNotCreated)
            {
                text = EvaluationResult.ValueDescription;
            }
            else
            {
                text = this.ActualText;
            }
            SetEvalInfo(text, textColor, evalResult?.Details);
            
            this.InvalidateViews();
        }

        /// <summary>
        /// Removes the result and puts back the row's normal text, colour and tooltip, whatever
        /// debugStopped says.
        /// </summary>
        public virtual void EndEvaluation(bool debugStopped)
        {
            EvaluationResult = null;
            ClearEvaluation();
            this.InvalidateViews();
        }

        /// <summary>
        /// Puts back the parent's header or body colour after evaluation text changes; other
        /// fitting types and rows without a CustomConnectionBlock parent are left as they are.
        /// </summary>
        public void RefreshEvaluationAppearance()
        {
            var parentConnectionBlock = this.ParentNode as CustomConnectionBlock;
            if (parentConnectionBlock != null)
            {
                switch (this.Fitting.FittingType)
                {
                    case FittingType.Header:
                        this.BackColor = parentConnectionBlock.HeaderColor;
                        break;

                    case FittingType.Body:
                        this.BackColor = parentConnectionBlock.BodyColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Text with a line break, looked for first as the platform newline and then as a bare line
        /// feed, or text wider than mMaximumEditorWidth is shortened by
        /// ConnectionBlock.GetFittingText so it fits before the out port. The text must not be
        /// null, since IndexOf runs on it first.
        /// </summary>
        protected virtual void SetEvalInfo(string text, Color textColor, string toolTipText)
        {
            int newLineIndex = text.IndexOf(Environment.NewLine);
            if (newLineIndex == -1)
                newLineIndex = text.IndexOf('\n');

            var textWidth = RaltaRix.Automation.Design.ConnectionBlocks.ConnectionBlock.GetTextWidth(text, this.Font);
            if (newLineIndex != -1 || textWidth > this.mMaximumEditorWidth)
            {
                var fittingText = RaltaRix.Automation.Design.ConnectionBlocks.ConnectionBlock.GetFittingText(text, this.Font, this.mMaximumEditorWidth,
                                                                      newLineIndex);
                this.Label.Text = fittingText;
            }
            else
            {
                this.Label.Text = text;
            }

            Label.TextColor = textColor;
            ToolTipText = toolTipText;

            RefreshEvaluationAppearance();
        }

        /// <summary>
        /// The label colour is reset to the parent block's body text colour, even for header rows.
        /// </summary>
        protected virtual void ClearEvaluation()
        {
            Label.Text = ActualText;
            Label.TextColor = ConnectionBlock.BodyTextColor;
            ToolTipText = String.Empty;

            RefreshEvaluationAppearance();
        }

        /// <summary>
        /// Static values always use the evaluated colour. With no result or an unknown state the
        /// not-evaluated colour is used, and only the Error state gets the error colour.
        /// </summary>
        protected Color GetEvalTextColor()
        {
            if (IsStaticValue)
            {
                return ThemeService.DebugEvaluatedTextColor;
            }

            if (EvaluationResult == null)
            {
                return ThemeService.DebugNotEvaluatedTextColor;
            }

            if (EvaluationResult.State == EvaluationState.Evaluated)
            {
                return ThemeService.DebugEvaluatedTextColor;
            }

            if (EvaluationResult.State == EvaluationState.Error)
            {
                return ThemeService.DebugEvaluationErrorTextColor;
            }

            return ThemeService.DebugNotEvaluatedTextColor;
        }

        #endregion // IEvaluationFitting Members
    }
}

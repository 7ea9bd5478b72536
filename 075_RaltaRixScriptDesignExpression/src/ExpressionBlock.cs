/*
 * Shows an expression from the host's ExpressionEval or ComponentTypeInfo as a diagram node. A
 * valid expression is split into text pieces, with a data input port above each distinct
 * identifier, followed by "= result" and an output port. An invalid or empty expression is shown
 * as one bold prompt, and its identifier ports are hidden. Initialize must run first: it creates
 * the execution and result ports and subscribes to component changes, and only then do
 * LayoutObjects and UpdateStyle do any work. Editing goes from EditStarting (OnComponentChanging)
 * to EditComplete (OnComponentChanged), then to compChangeService_ComponentChanged, which
 * revalidates and calls Resync(true) to rebuild the layout.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using RaltaRix.Design;
using Northwoods.Go;
using RaltaRix.Utils;
using RaltaRix.Reflection;
using RaltaRix.Script.Expression;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Utils.Extensions;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Drawing2D;

#endregion

namespace RaltaRix.Script.Design.Expression
{
    public class ExpressionBlock : ConnectionBlockBase, IExpressionBlock, IStyleable
    {
        #region Fields

        /// <summary>
        /// Set by Dispose. OnLostSelection checks it so a disposed block does not lay itself out
        /// again.
        /// </summary>
        bool mDisposed;
        /// <summary>
        /// Stays false until Initialize has created the ports and theme service. LayoutObjects and
        /// UpdateStyle return early before then because they use both.
        /// </summary>
        bool mInitialized = false;
        
        /// <summary>
        /// The single editable text. It is a child only while editing or while the expression is
        /// invalid. A valid layout removes it and shows separate pieces instead.
        /// </summary>
        ExtendedGoText mText = null;
        GoRoundedRectangle mRect;
        ConnectableMethod mConnectableMethod;

        ConnectionPort mExecutionInPort;
        ConnectionPort mExecutionOutPort;
        /// <summary>
        /// Output port bound to the host member named "Result". Like the two execution ports, it is
        /// left out of DataInputPorts and of the identifier port bookkeeping.
        /// </summary>
        ConnectionPort mResultPort;

        IComponentChangeService mCompChangeService;
        IServiceProvider mServiceProvider;
        IAutomationThemeService  mAutomationThemeService;

        /// <summary>
        /// Scope state from the most recent LayoutObjects. Resync compares it with the current
        /// state to detect changes, and UpdateStyle uses it to pick colours.
        /// </summary>
        bool mOutOfScope = false;
        #endregion

        #region Constants

        /// <summary>
        /// Padding between the rectangle's edges and the row of text pieces.
        /// </summary>
        const int TOP_MARGIN = 15;
        const int LEFT_MARGIN = 15;
        const int RIGHT_MARGIN = 15;
        const int BOTTOM_MARGIN = 15;
        /// <summary>
        /// Gap between a port and the rectangle edge it sits against.
        /// </summary>
        const int PORT_BUFFER = 3;
        
        /// <summary>
        /// {0} takes a type word with a trailing space, so "String " gives "Enter String
        /// Expression" and an empty string gives "Enter Expression".
        /// </summary>
        const string ENTER_EXPRESSION = "Enter {0}Expression";
        const string INVALID_EXPRESSION = "Invalid Expression";

        #endregion

        #region Constructor

        public ExpressionBlock()
            : base()
        {
            this.Resizable = false;
            base.Resizable = false;

            mRect = new GoRoundedRectangle();
            mRect.Brush = Brushes.Beige;
            mRect.Pen = Pens.DarkGray;
            mRect.DragsNode = true;
            mRect.Reshapable = false;
            mRect.Resizable = false;
            mRect.Selectable = false;
            mRect.AutoRescales = false;
            mRect.Corner = new System.Drawing.SizeF(0, 0);
            mRect.Location = new System.Drawing.PointF(0, 0);
            // Placeholder size only. LayoutObjects later sizes the rectangle to fit its text.
            mRect.SetSizeKeepingLocation(new System.Drawing.SizeF(20, 10));
            mRect.Corner = new System.Drawing.SizeF(5, 5);
            base.Add(mRect);

            mText = new ExtendedGoText();

            mText.Editable = true;
            mText.TransparentBackground = true;
            mText.BackgroundColor = Color.Transparent;
            mText.Bordered = false;
            mText.Reshapable = false;
            mText.Resizable = false;
            mText.DragsNode = true;
            mText.Selectable = false;
            mText.AutoRescales = false;
            mText.FontSize = 10;

            mText.Location = new PointF(mRect.Left, mRect.Top);

            Add(mText);

            // These handlers start and finish the write-back of edited text into the
            // ExpressionEval.
            mText.EditComplete += new EventHandler(mText_EditComplete);
            mText.EditStarting +=new CancelEventHandler(mText_EditStarting);
        }

        #endregion
       
        #region Override Properties

        public override IConnectionPort DefaultExecutionOutPort
        {
            get { return mExecutionOutPort; }
        }

        public override IConnectionPort DefaultExecutionInPort
        {
            get { return mExecutionInPort; }
        }

        public override string FullName
        {
            get
            {
                return mText.Text;
            }
        }
        #endregion

        #region IExpressionBlock members

        /// <summary>
        /// Yields every child port except the three fixed ones, meaning the identifier ports built
        /// by LayoutObjects. Ports hidden while the expression is invalid are still included.
        /// </summary>
        public IEnumerable<IConnectionPort> DataInputPorts
        {
            get
            {
                List<IConnectionPort> dataInputPorts = new List<IConnectionPort>();
                GoObject[] childObjects = CopyArray();
                
                using (GoGroupEnumerator groupEnumerator = GetEnumerator())
                {
                    while (groupEnumerator.MoveNext())
                    {
                        GoObject obj = groupEnumerator.Current;
                        IConnectionPort port = obj as IConnectionPort;
                        if (port != null && obj != mExecutionInPort && obj != mExecutionOutPort && obj != mResultPort)
                        {
                            dataInputPorts.Add(port);
                        }
                    }
                }

                return dataInputPorts;
            }
        }
        /// <summary>
        /// The result port that LayoutObjects binds to the "Result" member.
        /// </summary>
        public IConnectionPort DataOutputPort
        {
            get
            {
                return mResultPort;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the current expression and rebuilds the layout only when forced, when the shown
        /// text differs, or when the scope state changed. While a prompt or INVALID_EXPRESSION is
        /// shown, mText.Text never equals the expression, so every Resync rebuilds the layout.
        /// </summary>
        private void Resync(bool forceUpdate)
        {
            string expression;
            object obj = ConnectableHost.GetInstance((ExecutionEventArgs)null);
            if (obj is ExpressionEval)
            {
                expression = ((ExpressionEval)obj).Expression;
            }
            else if (obj is ComponentTypeInfo)
            {
                expression = ((ComponentTypeInfo)obj).GetExtendedMetaData("Expression") as string;
            }
            else
            {
                throw new InvalidCastException("Expression object must be of type ExpressionEval or ComponentTypeInfo");
            }

            // mOutOfScope is refreshed inside LayoutObjects, so this check only decides whether to
            // rebuild.
            bool outOfScope = ConnectableHost.IsOutOfScope(ConnectableHost);
            if (forceUpdate || mText.Text != expression || mOutOfScope != outOfScope)
            {
                mText.Text = expression;
                LayoutObjects();
            }
        }

        /// <summary>
        /// Layout all objects in both collapsed and expanded mode.
        /// </summary>
        private void LayoutObjects()
        {
            // Called from the constructor path and from Resync before Initialize. The ports and
            // fittings do not exist yet, so nothing is laid out.
            if (!mInitialized)
            {
                return;
            }

            // Snapshot of the children, because the loops below add and remove children of this
            // group.
            GoObject[] childObjects = CopyArray();

            Hashtable oldPorts = new Hashtable();

            mOutOfScope = ConnectableHost.IsOutOfScope(ConnectableHost);

            bool isValid;
            string expression;

            object obj = ConnectableHost.GetInstance((ExecutionEventArgs)null);
            if (obj is ExpressionEval)
            {
                ExpressionEval ee = (ExpressionEval) obj;
                expression = ee.Expression;
                isValid = ee.Valid;
            }
            else if (obj is ComponentTypeInfo)
            {
                // For a ComponentTypeInfo host the expression and validity are read from the base
                // instance's extended metadata.
                ComponentTypeInfo cti = (ComponentTypeInfo)ConnectableHost.GetBaseInstance(ConnectableHost, (ExecutionEventArgs)null);
                expression = (string)cti.GetExtendedMetaData("Expression");

                // Missing "Valid" metadata counts as valid.
                object valid = cti.GetExtendedMetaData("Valid");
                if (valid == null)
                {
                    isValid = true;
                }
                else
                {
                    isValid = (bool) valid;
                }
            }
            else
            {
                throw new InvalidCastException("Expression object must be of type ExpressionEval or ComponentTypeInfo");
            }

            mText.Text = expression;

            // Existing identifier ports are collected by member name so they can be reused, and
            // made visible again. Every text child, mText and old pieces alike, is removed before
            // the rebuild. Each identifier has one port because duplicates are skipped later, so
            // the Hashtable keys stay unique.
            foreach (GoObject childObj in childObjects)
            {
                if (childObj is ConnectionPort && childObj != mExecutionInPort && childObj != mExecutionOutPort && childObj != mResultPort)
                {
                    ConnectionPort port = childObj as ConnectionPort;
                    port.Visible = true;
                    oldPorts.Add(port.MemberInfo.Name, port);
                }
                else if (childObj is GoText)
                {
                    this.Remove(childObj);
                }
            }

            ToolTipText = "";
            if (!isValid)
            {
                // An empty expression gets a prompt naming the result type, but only for an
                // ExpressionEval host. Other hosts, and any non-empty invalid text, show
                // INVALID_EXPRESSION.
                if (expression == string.Empty)
                {
                    string prompt = string.Format(ENTER_EXPRESSION, string.Empty);
                    if (obj is ExpressionEval)
                    {
                        ExpressionEval ee = (ExpressionEval)obj;
                        if (ee.ResultType == typeof(string))
                        {
                            prompt = string.Format(ENTER_EXPRESSION, "String ");
                        }
                        else if (ee.ResultType == typeof(double))
                        {
                            prompt = string.Format(ENTER_EXPRESSION, "Numeric ");
                        }
                        else if (ee.ResultType == typeof(bool))
                        {
                            prompt = string.Format(ENTER_EXPRESSION, "Boolean ");
                        }
                        mText.Text = prompt;
                    }
                    else
                    {
                        mText.Text = INVALID_EXPRESSION;
                    }

                }
                else
                {
                    mText.Text = INVALID_EXPRESSION;
                }
                // Bold marks the prompt state. mText is added back because the loop above removed
                // it.
                mText.Font = new Font(mText.Font,FontStyle.Bold);
                this.Add(mText);

                mText.Top = mRect.Top + TOP_MARGIN;
                mText.Left = mRect.Left + LEFT_MARGIN;

                // The rectangle wraps the text plus margins. For example, text 100 wide and 14
                // high gives a 130 by 44 rectangle.
                mRect.Height = TOP_MARGIN + mText.Height + BOTTOM_MARGIN;
                mRect.Width = LEFT_MARGIN + mText.Width + RIGHT_MARGIN;

                // The execution ports are centred on the text row and inset PORT_BUFFER from the
                // left and right edges.
                mExecutionInPort.Center = mText.Center;
                mExecutionInPort.Left = mRect.Left + PORT_BUFFER;

                mExecutionOutPort.Center = mText.Center;
                mExecutionOutPort.Right = mRect.Right - PORT_BUFFER;

                mResultPort.Center = mRect.Center;
                mResultPort.Bottom = mRect.Bottom - PORT_BUFFER;

                // Identifier ports are parked at the rectangle and hidden rather than removed, so
                // a later valid layout finds them again in oldPorts.
                foreach (GoObject childObj in childObjects)
                {
                    if (childObj is ConnectionPort && childObj != mExecutionInPort && childObj != mExecutionOutPort && childObj != mResultPort)
                    {
                        childObj.Position = mRect.Position;
                        childObj.Visible = false;
                    }
                }
                UpdateStyle();
                mRect.InvalidateViews();
                return;
            }
            // Valid path: mText leaves the group and is replaced by non-editable pieces. Clicking
            // any piece reopens mText through mText_Click.
            this.Remove(mText);

           
            float leftLoc = mRect.Left + LEFT_MARGIN;

            // Keys are identifier start indexes in ascending order, which is the left-to-right
            // order the pieces are laid out in.
            SortedList<int, string> varPosition = ExpressionHelper.GetIdentifiersByPosition(expression);
            ComponentIdentity myUniqueId = ExtendedProperty.GetUniqueId(ConnectableHost);

            // Index of the last character already emitted; -1 means nothing has been emitted yet.
            // Identifiers already in completed are skipped, so a repeated identifier gets no piece
            // or port of its own. Its characters become part of the next literal run. For "a+a",
            // "a" is emitted at 0, the second "a" is skipped, and the tail "+a =" follows.
            int lastEndOfStatementIndex = -1;
            List<string> completed = new List<string>();

            foreach (int index in varPosition.Keys)
            {
                string identifier = varPosition[index];
                if (completed.Contains(identifier))
                    continue;

                // Length of the literal text since the last emitted identifier. For "x*2+y", x at
                // 0 moves the index to 0; y at 4 gives 4 - 1 = 3, so Substring(1, 3) is "*2+".
                // After each identifier the index moves to its last character.
                int textStartIndex = index - (lastEndOfStatementIndex + 1);

                if (textStartIndex > 0)
                {
                    //Get text from last var name to next var name
                    GoText text = CreateGoText(expression.Substring(lastEndOfStatementIndex + 1, textStartIndex));
                    this.Add(text);
                    text.Location = new PointF(leftLoc, mRect.Top + TOP_MARGIN);
                    leftLoc = text.Right;
                }

                GoText identifierText = CreateGoText(identifier);

                this.Add(identifierText);
                identifierText.Location = new PointF(leftLoc, mRect.Top + TOP_MARGIN);

                leftLoc = identifierText.Right;

                // increment
                lastEndOfStatementIndex = index + (identifier.Length - 1);

                MemberInfo member = null;
                // Each identifier must match an input member on the host's body fittings;
                // otherwise layout stops with an exception.
                foreach (BaseFitting fitting in mConnectableMethod.BodyFittings)
                {
                    if (fitting.InMember != null && fitting.InMember.Name == identifier)
                    {
                        member = fitting.InMember;
                        break;
                    }
                }
                if (member == null)
                {
                    throw new NullReferenceException(string.Format("Could not find Member: {0} on Expression's ConnectableHost", identifier));
                }
                // A reused port is removed from oldPorts so the cleanup after the loop keeps it.
                ConnectionPort port = oldPorts[identifier] as ConnectionPort;
                if (port == null)
                {
                    port = new ConnectionPort(true, member, myUniqueId, mServiceProvider);
                    this.Add(port);
                }
                else
                {
                    port.MemberInfo = member;
                    oldPorts.Remove(identifier);
                }
                // Links enter at top centre. The port sits over the identifier's text, nudged 1
                // left, with its top PORT_BUFFER below the rectangle top.
                port.ToSpot = Northwoods.Go.GoObject.TopCenter;
                port.Center = identifierText.Center;
                port.Left = port.Left - 1;
                port.Top = mRect.Top + PORT_BUFFER;
                
                completed.Add(identifier);
            }

            GoText txt;
            // Any text after the last emitted identifier goes before " =". For "x*2+y+1" the index
            // is 4 and the length is 7, giving "+1 =". An expression that ends with an identifier
            // gets just " =".
            if (expression.Length - 1 > lastEndOfStatementIndex)
            {
                string eos = expression.Substring(lastEndOfStatementIndex + 1, expression.Length - (lastEndOfStatementIndex + 1)) + " =";
                txt = CreateGoText(eos);
            }
            else
            {
                txt = CreateGoText(" =");
            }
            this.Add(txt);
            txt.Location = new PointF(leftLoc, mRect.Top + TOP_MARGIN);
            leftLoc = txt.Right;

            txt = CreateGoText(" result");
            this.Add(txt);
            txt.Location = new PointF(leftLoc, mRect.Top + TOP_MARGIN);
            leftLoc = txt.Right;

            // The host's body fittings must expose an output member named "Result", or layout
            // throws.
            MemberInfo resultMemberInfo = null;
            foreach (BaseFitting fitting in mConnectableMethod.BodyFittings)
            {
                if (fitting.OutMember != null && fitting.OutMember.Name == "Result")
                {
                    resultMemberInfo = fitting.OutMember;
                    break;
                }
            }
            if (resultMemberInfo == null)
            {
                throw new NullReferenceException("Could not find Result member for Expression");
            }
            mResultPort.MemberInfo = resultMemberInfo;
            mResultPort.MemberComponentId = myUniqueId;
            mResultPort.Center = txt.Center;
            mResultPort.Left = mResultPort.Left + 2;
            // The text top is rect.Top + TOP_MARGIN and the rectangle height adds BOTTOM_MARGIN,
            // which has the same value. So txt.Bottom + TOP_MARGIN equals the rectangle bottom,
            // and the port ends PORT_BUFFER above it.
            mResultPort.Bottom = txt.Bottom + TOP_MARGIN - PORT_BUFFER;
            this.Add(mResultPort);
            
            // Whatever remains in oldPorts belongs to identifiers no longer in the expression, so
            // those ports are dropped.
            foreach (ConnectionPort port in oldPorts.Values)
            {
                this.Remove(port);
            }

            mRect.Height = TOP_MARGIN + txt.Height + BOTTOM_MARGIN;
            // Width runs from the rectangle's left edge to the end of the last piece, plus 15 of
            // right padding taken from LEFT_MARGIN.
            mRect.Width = leftLoc - mRect.Left + LEFT_MARGIN;

            mExecutionInPort.Center=mRect.Center;
            mExecutionInPort.Left=mRect.Left + PORT_BUFFER;

            mExecutionOutPort.Center=mRect.Center;
            mExecutionOutPort.Right=mRect.Left + mRect.Width - PORT_BUFFER;

            UpdateStyle();

            mRect.InvalidateViews();
        }

        /// <summary>
        /// Builds one non-editable, auto-sizing piece and adds it to the group. Its click handler
        /// lets any piece open the editor on mText.
        /// </summary>
        private GoText CreateGoText(string text)
        {
            ExtendedGoText txt = new ExtendedGoText();
            txt.Text = text;

            txt.TransparentBackground = true;
            txt.AutoResizes = true;

            txt.Editable = false;
            txt.Reshapable = false;
            txt.Resizable = false;
            txt.DragsNode = true;
            txt.Selectable = false;
            txt.AutoRescales = false;
            txt.AutoResizes = true;
            this.Add(txt);
            txt.Click += new EventHandler(mText_Click);

            return txt;
        }

        /// <summary>
        /// The header input member named "DoWork" becomes the execution in port's member. If it is
        /// missing, Initialize throws.
        /// </summary>
        private MemberInfo GetDoWorkMethod()
        {
            MemberInfo doworkMethod = null;

            foreach (BaseFitting fitting in mConnectableMethod.HeaderFittings)
            {
                if (fitting.InMember != null && fitting.InMember.Name == "DoWork")
                {
                    doworkMethod = fitting.InMember;
                    break;
                }
            }

            if (doworkMethod == null)
            {
                throw new NullReferenceException("Could not find DoWork member Expression's ConnectableHost");
            }

            return doworkMethod;
        }
        /// <summary>
        /// The header output member named "Complete" becomes the execution out port's member. If it
        /// is missing, Initialize throws.
        /// </summary>
        private MemberInfo GetCompleteEvent()
        {
            MemberInfo completeEvent = null;

            foreach (BaseFitting fitting in mConnectableMethod.HeaderFittings)
            {
                if (fitting.OutMember != null && fitting.OutMember.Name == "Complete")
                {
                    completeEvent = fitting.OutMember;
                    break;
                }
            }

            if (completeEvent == null)
            {
                throw new NullReferenceException("Could not find Complete event on Expression's ConnectableHost");
            }

            return completeEvent;
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Reacts only to changes of this block's own ExpressionEval. It regenerates source from
        /// the expression and its identifiers, validates it against the host id, stores Valid, and
        /// then forces a rebuild. Both services are requested with true, meaning they must be
        /// present.
        /// </summary>
        void compChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            ExpressionEval expressionEval = ConnectableHost.GetInstance((ExecutionEventArgs) null) as ExpressionEval;
            if (expressionEval == null)
            {
                return;
            }
            if (e.Component == expressionEval)
            {
                IExpressionCodeGenerator expressionCodeGenerator = expressionEval.Site.GetService<IExpressionCodeGenerator>(true);
                IEnumerable<ExpressionIdentifier> list = expressionEval.GetIdentifiers(expressionEval.Expression);
                string expressionSource = expressionCodeGenerator.GenerateExpressionSource(expressionEval.Expression, list, expressionEval.ResultType);
                IExpressionValidator expressionValidator = expressionEval.Site.GetService<IExpressionValidator>(true);
                expressionEval.Valid = expressionValidator.Validate(ConnectableHost.InstanceUniqueId, expressionSource);
                
                Resync(true);
            }
        }
        #endregion

        #region BlockBase overrides

        /// <summary>
        /// Returns the first child port whose member name and member type match, or null if none
        /// does. Only those two values are compared.
        /// </summary>
        public override IConnectionPort GetPort(string memberName, MemberTypes memberType, bool inPort, ComponentIdentity memberComponentId)
        {
            ConnectionPort port = null;

            using(GoGroupEnumerator groupEnum = GetEnumerator())
            {
                while(groupEnum.MoveNext())
                {
                    GoObject obj=groupEnum.Current;
                    ConnectionPort checkPort=obj as ConnectionPort;
                    if(checkPort!=null&&checkPort.MemberInfo!=null&&checkPort.MemberInfo.MemberType==memberType&&checkPort.MemberInfo.Name==memberName)
                    {
                        port=checkPort;
                        break;
                    }
                }
            }

            return port;
        }
        /// <summary>
        /// The host must be a ConnectableMethod, since its fittings supply the DoWork, Complete,
        /// Result and identifier members. All three fixed ports must exist before mInitialized is
        /// set and LayoutObjects runs.
        /// </summary>
        public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(connectableHost, serviceProvider, initialCreate);
            mConnectableMethod = ConnectableHost as ConnectableMethod;
            if (mConnectableMethod == null)
            {
                throw new NullReferenceException("Host for Expression must be ConnectableMethod");
            }
            mServiceProvider = serviceProvider;

            mAutomationThemeService = (IAutomationThemeService)serviceProvider.GetService<IAutomationThemeService>(true);

            mCompChangeService = serviceProvider.GetService<IComponentChangeService>(true);
            // Removed again in Dispose.
            mCompChangeService.ComponentChanged += new ComponentChangedEventHandler(compChangeService_ComponentChanged);
            
            ComponentIdentity uniqueId = ExtendedProperty.GetUniqueId(ConnectableHost);
            
            // Created without a member; LayoutObjects later assigns the Result member and
            // component id.
            mResultPort = new ConnectionPort(false, null, mConnectableMethod.InstanceUniqueId, serviceProvider);
            mResultPort.FromSpot = Northwoods.Go.GoObject.BottomCenter;
            base.Add(mResultPort);

            mExecutionInPort = new ConnectionPort(true, GetDoWorkMethod(), uniqueId, serviceProvider);
            Add(mExecutionInPort);

            mExecutionOutPort = new ConnectionPort(false, GetCompleteEvent(), uniqueId, serviceProvider);
            Add(mExecutionOutPort);

            mInitialized = true;
            LayoutObjects();
        }
        /// <summary>
        /// Unsubscribes from component changes once. mDisposed is set even when no service was ever
        /// attached.
        /// </summary>
        public override void Dispose()
        {
            if (!mDisposed && mCompChangeService != null)
            {
                mCompChangeService.ComponentChanged -= new ComponentChangedEventHandler(compChangeService_ComponentChanged);
                mCompChangeService = null;
            }
            mDisposed = true;
            base.Dispose();
        }
        /// <summary>
        /// Runs the base resync, then a non-forced rebuild that happens only if the expression or
        /// scope changed.
        /// </summary>
        public override void Resync()
        {
            base.Resync();
            Resync(false);
        }

        #endregion

        #region IStyleable members

        /// <summary>
        /// Picks pen and brush from the theme according to mOutOfScope. A gradient spans the
        /// block's current Bounds, so it must be rebuilt whenever the bounds change.
        /// </summary>
        public void UpdateStyle()
        {
            if (!mInitialized)
            {
                return;
            }

            if (mOutOfScope)
            {
                mRect.Pen = new Pen(mAutomationThemeService.OutofScopeBackgroundColor);
                if (mAutomationThemeService.UseGradients)
                {
                    mRect.Brush = new System.Drawing.Drawing2D.LinearGradientBrush(Rectangle.Ceiling(Bounds), mAutomationThemeService.OutofScopeBackgroundColor, mAutomationThemeService.OutOfScopeGradientColor, LinearGradientMode.Horizontal);
                }
                else
                {
                    mRect.Brush = new SolidBrush(mAutomationThemeService.OutofScopeBackgroundColor);
                }
            }
            else
            {
                Color backgroundColor = mAutomationThemeService.GeneralBackgroundColor;
                mRect.Pen = new Pen(backgroundColor);
                if (mAutomationThemeService.UseGradients)
                {
                    mRect.Brush = new System.Drawing.Drawing2D.LinearGradientBrush(Rectangle.Ceiling(Bounds), backgroundColor, mAutomationThemeService.OutOfScopeGradientColor, LinearGradientMode.Horizontal);
                }
                else
                {
                    mRect.Brush = new SolidBrush(backgroundColor);
                }
            }
        }

        #endregion

        #region Layout Children

        /// <summary>
        /// Empty on purpose. Child positions come only from LayoutObjects.
        /// </summary>
        public override void LayoutChildren(GoObject childchanged)
        {

        }
        #endregion

        #region override methods


        /// <summary>
        /// Rebuilds the brush so a gradient matches the new bounds.
        /// </summary>
        protected override void OnBoundsChanged(RectangleF old)
        {
            base.OnBoundsChanged(old);
            UpdateStyle();
        }

        /// <summary>
        /// mText is still a child after an edit or in the prompt state. Losing selection then
        /// rebuilds the layout, turning edited text back into pieces.
        /// </summary>
        public override void OnLostSelection(GoSelection sel)
        {
            base.OnLostSelection(sel);
            if (!mDisposed && Contains(mText))
            {
                LayoutObjects();
            }
        }
       
        /// <summary>
        /// Edits are refused when the sender is an AutomationDesignerControl that cannot modify.
        /// Otherwise mText starts editing in the sender view.
        /// </summary>
        private void mText_Click(object sender, EventArgs e)
        {
            if (sender is AutomationDesignerControl && !((AutomationDesignerControl)sender).CanModify())
            {
                return;
            }

            mText.DoBeginEdit(sender as GoView);
        }
        /// <summary>
        /// Editing is cancelled unless the host instance is an ExpressionEval. The raw expression
        /// replaces any prompt, in regular font, at the text row. OnComponentChanging here pairs
        /// with OnComponentChanged in mText_EditComplete.
        /// </summary>
        private void mText_EditStarting(object sender, CancelEventArgs e)
        {
            ExpressionEval expEval = ConnectableHost.GetInstance((ExecutionEventArgs) null) as ExpressionEval;
            if (expEval == null)
            {
                e.Cancel = true;
                return;
            }


            //Suspend the edit for the current expression this basically does not mark the component as dirty, this should be done on the completion of an edit
            IEditStatusService service = expEval.Site.GetService(typeof(IEditStatusService)) as IEditStatusService;
            if (service != null)
            {
                service.Suspend();
            }

            PropertyDescriptor property = TypeDescriptor.GetProperties(expEval)["Expression"];
            mCompChangeService.OnComponentChanging(expEval, property);

            mText.Text = expEval.Expression;

            mText.Font = new Font(mText.Font,FontStyle.Regular);

            Add(mText);
            mText.Position = new System.Drawing.PointF(mRect.Left + LEFT_MARGIN, mRect.Top + TOP_MARGIN);

            // Editor width leaves margins plus 30, so a 200-wide rectangle gives 200 - 15 - 15 -
            // 30 = 140.
            int mbuffer = 30;
            mText.Width = mRect.Width - LEFT_MARGIN - RIGHT_MARGIN - mbuffer; 
        }
        /// <summary>
        /// Resumes edit tracking, stores the edited text, and reports the change. The designer's
        /// change service then raises ComponentChanged, which compChangeService_ComponentChanged
        /// handles by validating and forcing a rebuild.
        /// </summary>
        private void mText_EditComplete(object sender, EventArgs e)
        {
            
            ExpressionEval expEval = ConnectableHost.GetInstance((ExecutionEventArgs) null) as ExpressionEval;
            if (expEval == null)
            {
                return;
            }

            // Requested with false, so the service may be absent, which is why it is null-checked.
            IEditStatusService service = expEval.Site.GetService<IEditStatusService>(false);
            if (service != null)
            {
                service.Resume();   
            }

            expEval.Expression = mText.Text;

            PropertyDescriptor property = TypeDescriptor.GetProperties(expEval)["Expression"];
            mCompChangeService.OnComponentChanged(expEval, property, null, null);
        }

        #endregion
    }
}

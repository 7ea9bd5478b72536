/*
 * Shows a property of a connectable host as an in-place editable label, which replaces the static
 * label drawn by the base FittingBlock. Initialize reads the property's current value, builds an
 * EditableLabel for the property's type (or its cast type), swaps it in for the base label, and
 * subscribes to the fitting's display-name, underlying-value and allow-edit events. When the user
 * commits an edit, the value is written to the host by reflection and the block becomes edited.
 * That changes its text color, tooltip and masked text, and under a non-Always edit style it also
 * stops links into the in-port. Reset undoes this, optionally inside a designer transaction.
 * Layout, width measurement and evaluation display all work on the edit label, so Initialize must
 * run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Northwoods.Go;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using RaltaRix.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.DynamicMembers;
using RaltaRix.Automation.Design.Debugging;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// This FittingBlock can be used to create a editable property.  When this type of property is edited, there is no
    /// described return value.  This fitting is used to force the editing of a property that is not returned.<br/><br/>
    /// 
    /// This fitting block consists of an editable label that displays the display name of the fitting or the edited value.
    /// The actual editor used depends on the type of the property to be edited. <br/><br/>
    /// 
    /// This fitting has optional support for:<br/>
    /// <blockquote> 
    /// 1. Linking (in) if/only if it has not been edited.<br/>
    /// 2. Not being edited if there is a link to its in port when the design document is loaded.<br/>
    /// 3. A retained prefix - such as "v" in readonly behavior on a variable.<br/>
    ///  </blockquote>
    /// </summary>
    public partial class EditableFittingBlock : FittingBlock, IEvaluationFitting, IEditableFittingBlock
    {
        /// <summary>
        /// Shown instead of an edited value whose label holds sensitive data; when the fitting
        /// shows its edited prefix, the prefix goes in front.
        /// </summary>
        private const string EDITED_VALUE_MASK = "Hidden";

        /// <summary>
        /// Set in Initialize and possibly null; Reset raises changing and changed notifications
        /// only when it is present.
        /// </summary>
        private IComponentChangeService mComponentChangeService;
        private IMemberChangeService mMemberChangeService;
        /// <summary>
        /// Kept from Initialize so that Reset can look up IDesignerHost and value updates can build
        /// type descriptor contexts.
        /// </summary>
        private IServiceProvider mServiceProvider;

        // Support for not allowing edit if linked.
        private bool mAllowEditIfLinked;

        // Support for not allowing linking if edited.
        private bool mAllowLinkIfEdited = true;

        /// <summary>
        /// Backing field for Edited. It is assigned only through that setter, so the label color,
        /// tooltip, port connectability and masked text always follow it.
        /// </summary>
        private bool mEdited;

        // Context menu support
        private ToolStripMenuItem mResetMenuItem;
        /// <summary>
        /// GetMenu inserts this right after the reset item, but only when that item is not the last
        /// visible entry.
        /// </summary>
        private ToolStripSeparator mSep1MenuItem;
        /// <summary>
        /// Holds the label width measured at its natural size. GetBestWidth relies on it because
        /// Layout and Collapse later overwrite the live label width.
        /// </summary>
        protected float mRealLabelWidth;

        /// <summary>
        /// Created in Initialize, where it replaces the base label. It is null until then, which is
        /// why UpdateStyle, Layout and GetBestWidth test it first.
        /// </summary>
        protected EditableLabel mEditLabel;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EditableFittingBlock()
            : base()
        {
            // setup context menu
            mResetMenuItem = new ToolStripMenuItem("&Reset Changes");
            // The handler is attached once here, and the same item object is reinserted each time
            // GetMenu builds a menu.
            mResetMenuItem.Click += this.ResetMenuItem_Click;
            mSep1MenuItem = new GoToolStripSeparator();
        }

        /// <summary>
        /// Gets whether or not this fitting is in the state of having a static value (is edited), since
        /// the overriden method does not apply when the fitting is edited. 
        /// </summary>
        protected override bool IsStaticValue
        {
            // When edited, the fitting carries a fixed value chosen by the user instead of one
            // supplied through a link.
            get { return this.Edited; }
        }

        /// <summary>
        /// Overriden to access EditableFitting.DefaultText.
        /// </summary>
        public override string DisplayName
        {
            // This returns the fitting's DefaultText, which SetDisplayName overwrites whenever the
            // name changes.
            get { return this.EditableFitting.DefaultText; }
        }

        /// <summary>
        /// Gets the Type to use to edit the text for this editable fitting.
        /// </summary>
        public Type TypeToEdit
        {
            get
            {
                // A cast type registered on the host under this property's name takes precedence
                // over the declared type. This is how ChangeType retargets the editor.
                Type type = ConnectableHost.GetCastType(this.PropInfo.Name);
                if (type != null) return type;

                return this.PropInfo.PropertyType;
            }
        }

        public EditableFitting EditableFitting
        {
            get
            {
                // Initialize throws unless the fitting is an EditableFitting, so after
                // initialization this cast does not yield null.
                return this.Fitting as EditableFitting;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this node is in an edited state.
        /// </summary>
        public bool Edited
        {
            get { return mEdited; }
            set
            {
                // The flag is stored before the visual updates below, because SetEditLabelColor
                // and UpdateSensitiveText read the new state.
                mEdited = value;
                // ensure font is not fixed and value is correct
                mEditLabel.Font = new Font(mLabel.Font, FontStyle.Regular);

                // Unless the edit style is Always, mAllowLinkIfEdited is false, so an edited
                // fitting stops accepting new links into its in-port.
                if (mEdited)
                {
                    this.ToolTipText = EditableFitting.EditedToolTipText;
                    mEditLabel.ToolTip = EditableFitting.EditedToolTipText;

                    if (InPort != null)
                    {
                        if (!mAllowLinkIfEdited)
                        {
                            InPort.IsConnectable = false;
                        }
                    }
                }
                else
                {
                    // Leaving the edited state always makes the in-port connectable again,
                    // whatever the edit style.
                    this.ToolTipText = String.Empty;
                    if (InPort != null)
                        InPort.IsConnectable = true;
                }
                // Color and masked text are recomputed last, so they match the state just stored.
                SetEditLabelColor(this.Fitting, mEdited);
                UpdateSensitiveText();
            }
        }

        /// <summary>
        /// Gets the property info for this fitting.
        /// </summary>
        public PropertyInfo PropInfo
        {
            get
            {
                // The out member is preferred, and the in member is used only when the out member
                // is not a property. If neither is a property, the result is null.
                PropertyInfo pInfo = this.Fitting.OutMember as PropertyInfo;
                if (pInfo == null)
                    pInfo = this.Fitting.InMember as PropertyInfo;
                return pInfo;
            }
        }

        /// <summary>
        /// The editable label contained in this EditableFittingBlock.
        /// </summary>
        public EditableLabel EditLabel
        {
            get { return mEditLabel; }
        }

        /// <summary>
        /// Gets or sets whether or not the edit label can contain multiple lines of text.
        /// </summary>
        public bool AllowMultiLine
        {
            get;
            set;
        }

        protected override void RefreshSensitiveAppearance()
        {
            base.RefreshSensitiveAppearance();
            // The base refresh can change the label's contents, so the natural width used by
            // GetBestWidth is re-measured afterwards.
            if (mEditLabel != null)
                mRealLabelWidth = mEditLabel.Width;
        }

        /// <summary>
        /// An edited value is hidden behind the mask; for example, with prefix "v" shown, the
        /// sensitive text becomes "vHidden". An unedited fitting shows DefaultText, which reveals
        /// no value.
        /// </summary>
        protected virtual void UpdateSensitiveText()
        {
            if (this.Edited)
            {
                if (this.EditableFitting.ShowEditedPrefix)
                {
                    this.mEditLabel.SensitiveDataText = this.EditableFitting.EditedPrefix + EDITED_VALUE_MASK;
                }
                else
                {
                    this.mEditLabel.SensitiveDataText = EDITED_VALUE_MASK;
                }
            }
            else
            {
                this.mEditLabel.SensitiveDataText = this.EditableFitting.DefaultText;
            }
        }

        public EditableLabel GetText()
        {
            return mEditLabel;
        }

        /// <summary>
        /// The text goes to ActualText, the label and mText, which Expand uses to refill the label
        /// after Collapse. The color follows the edited argument, but the Edited flag itself is
        /// left unchanged.
        /// </summary>
        private void SetText(string text, bool edited)
        {
            this.ActualText = text;
            mEditLabel.Font = new Font(mEditLabel.Font, FontStyle.Regular);
            mEditLabel.Text = text;
            SetEditLabelColor(this.Fitting, edited);
            // mText is read back from the label rather than from the argument, so it holds exactly
            // what the label kept.
            mText = mEditLabel.Text;
        }

        public override void UpdateStyle()
        {
            base.UpdateStyle();

            if (null == mEditLabel)
                return;

            // An edited fitting uses the edited-fitting color; otherwise the parent's body text
            // color is used, which requires the parent node to be a CustomConnectionBlock.
            mEditLabel.TextColor = this.Edited ? ThemeService.EditedFittingTextColor : ((CustomConnectionBlock)this.ParentNode).BodyTextColor;
        }

        /// <summary>
        /// Does nothing unless the fitting is edited. With sendChangeEvent, the reset runs inside a
        /// "Reset Changes" designer transaction with component change notifications. Without it,
        /// InternalReset runs directly, which is the path taken for links found at load time and
        /// for cleared evaluation values.
        /// </summary>
        private void Reset(bool sendChangeEvent)
        {
            if (this.Edited)
            {
                if (sendChangeEvent)
                {
                    // we must have a IDesignerHost in order to canel transactions
                    IDesignerHost host = mServiceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (null == host)
                    {
                        // Without a designer host, no transaction can be created, so the reset is
                        // refused with an exception instead of running outside one.
                        throw new ServiceNotAvailableException(typeof(IDesignerHost));
                    }
                    DesignerTransaction transaction = host.CreateTransaction("Reset Changes");
                    try
                    {
                        IConnectionBlock cb = (IConnectionBlock)this.ParentNode;

                        // notify other nodes of changes as necessary (shared)
                        if (this.mComponentChangeService != null)
                        {
                            // Both the block and its host get a changing notification before the
                            // reset and a matching changed notification after it, so listeners see
                            // the change bracketed on both objects.
                            this.mComponentChangeService.OnComponentChanging(cb, null);
                            this.mComponentChangeService.OnComponentChanging(cb.ConnectableHost, null);
                        }

                        // send out events in case shared variables had links
                        RaltaRix.Automation.Design.ConnectionBlocks.ConnectionBlock.SendLinkChangedEvents(this, mComponentChangeService);

                        // perform the actual work of resetting the value
                        InternalReset();

                        // notify the necessary parties of changes
                        if (mComponentChangeService != null)
                        {
                            mComponentChangeService.OnComponentChanged(cb, null, null, null);
                            mComponentChangeService.OnComponentChanged(cb.ConnectableHost, null, null, null);
                        }
                    }
                    catch
                    {
                        // On any failure, the transaction is cancelled and its reference cleared,
                        // so the finally block does not also commit it; the exception is then
                        // rethrown.
                        if (transaction != null)
                        {
                            transaction.Cancel();
                            transaction = null;
                        }
                        throw;
                    }
                    finally
                    {
                        if (transaction != null)
                        {
                            // Commit runs only on success, because the catch block clears the
                            // reference before rethrowing.
                            transaction.Commit();
                        }
                    }
                }
                else
                {
                    InternalReset();
                }
            }
        }

        private void InternalReset()
        {
            // The host property is cleared to null first; the label then returns to the default
            // text and the fitting to the unedited state.
            this.PropInfo.SetValue(this.ConnectableHost, null, null);
            SetText(this.EditableFitting.DefaultText, false);
            this.Edited = false;
            object newEditValue = null;
            // Unlike PropInfo, this prefers the in member. A DefaultValueAttribute on that member
            // supplies the value handed to the editor, and it is written back to the host when
            // there is no prototype.
            object[] foundAttributes = (this.EditableFitting.InMember ?? this.EditableFitting.OutMember).GetCustomAttributes(typeof(DefaultValueAttribute), true);
            if (foundAttributes.Length > 0)
            {
                newEditValue = ((DefaultValueAttribute)foundAttributes[0]).Value;
            }
            // A prototype takes precedence over the attribute: its stored default is marked unset
            // and replaced by the default text, and the attribute value is not written to the
            // host.
            if (this.EditableFitting.Prototype != null)
            {
                this.EditableFitting.Prototype.DefaultSet = false;
                this.EditableFitting.Prototype.DefaultValue = this.EditableFitting.DefaultText;
                this.mEditLabel.Text = this.EditableFitting.DefaultText;// using SetText will mark as edited
            }
            else if (newEditValue != null)
            {
                this.PropInfo.SetValue(this.ConnectableHost, newEditValue, null);
            }

            // Reset the edit control
            mEditLabel.Font = new Font(mEditLabel.Font, FontStyle.Regular);
            mEditLabel.EditValue = newEditValue;
            mEditLabel.UpdateToolTip();

            // notify fitting in case we want to do anything
            this.EditableFitting.OnReset();

            // The text has changed length, so the natural width is re-measured and the parent
            // block laid out again.
            mRealLabelWidth = mEditLabel.Width;

            BaseBlock parentNode = this.ParentNode as BaseBlock;
            if (parentNode != null)
                parentNode.Layout();
        }
        /// <summary>
        /// Only Body fittings switch between the edited and property-body colors; every other
        /// fitting type gets the general text color whatever modified says.
        /// </summary>
        protected void SetEditLabelColor(BaseFitting fitting, bool modified)
        {
            if (fitting.FittingType == FittingType.Body)
            {
                if (modified)
                {
                    mEditLabel.TextColor = ThemeService.EditedFittingTextColor;
                }
                else
                {
                    mEditLabel.TextColor = ThemeService.PropertyBodyTextColor;
                }
                return;
            }
            else
            {
                mEditLabel.TextColor = ThemeService.GeneralTextColor;
            }
        }

        /// <summary>
        /// The cast is registered on the host under the default member's name. RefreshFitting then
        /// points the editor at the new TypeToEdit and restores the default text.
        /// </summary>
        protected override void ChangeType(Type newType)
        {
            this.ConnectableHost.ApplyTypeCast(this.DefaultMemberInfo.Name, newType);
            RefreshFitting();
        }

        /// <summary>
        /// Removing the cast also resets any edited value, in a transaction, before the editor is
        /// refreshed for the declared type.
        /// </summary>
        protected override void ResetType()
        {
            this.ConnectableHost.RemoveTypeCast(this.DefaultMemberInfo.Name);
            this.ResetChanges();
            RefreshFitting();
        }

        public override void RefreshFitting()
        {
            // The editor is refreshed before the base refresh, so the base works with the label's
            // updated type and text.
            this.RefreshTypeEditor();
            base.RefreshFitting();
        }

        /// <summary>
        /// When edits are not allowed while linked, a fitting loaded with links already on its
        /// in-port drops its edited value without change events, so a link and a static value never
        /// coexist.
        /// </summary>
        public override void OnLinksDeserialized()
        {
            base.OnLinksDeserialized();
            if (!mAllowEditIfLinked && this.InPort != null)
            {
                if (this.InPort.LinksCount > 0)
                {
                    this.Reset(false);
                }
            }
        }

        /// <summary>
        /// The default text is always updated, but it is shown only while unedited, so a user's
        /// value is never replaced by a name change.
        /// </summary>
        public override void SetDisplayName(string displayName)
        {
            this.EditableFitting.DefaultText = displayName;
            if (!this.Edited)
            {
                this.ActualText = displayName;
                SetText(displayName, this.Edited);
                mEditLabel.Text = displayName;
            }
        }

        /// <summary>
        /// The label gets the same sensitivity flag as the block so that it masks its own text.
        /// </summary>
        public override bool UpdateSensitivity()
        {
            bool result = base.UpdateSensitivity();
            if (mEditLabel != null)
                mEditLabel.IsSensitiveData = this.mIsSensitive;
            return result;
        }

        /// <summary>
        /// The order matters: the value is read before the label exists, the label is built and
        /// configured before Edited is set (the setter writes to it), and the event handlers are
        /// attached last.
        /// </summary>
        public override void Initialize(BaseFitting fitting, IConnectableHost connectableHost, IServiceProvider serviceProvider)
        {
            base.Initialize(fitting, connectableHost, serviceProvider);
            this.mServiceProvider = serviceProvider;
            EditableFitting edFitting = fitting as EditableFitting;
            if (edFitting == null)
            {
                throw new InvalidCastException("Fitting must be of type EditableFitting");
            }

            // get change services
            this.mComponentChangeService = serviceProvider.GetService<IComponentChangeService>(false);

            // Initialization work supplied by developer: MUST supply value for at least OUT or IN property for the Edit to be valid
            if (fitting.InMember == null && fitting.OutMember == null)
            {
                throw new NullReferenceException("The InMember and OutMember of a EditableFitting cannot both be null.");
            }

            object editValue;
            // The value is read from different targets: a dynamic property's member provider; the
            // host when PropertyOnHost is set; a static read for ConnectableProperties hosts; the
            // host's GetInstance(null) when the declaring type does not match the host; and
            // otherwise the host itself.
            if (this.PropInfo is DynamicPropertyInfo)
            {
                editValue = this.PropInfo.GetValue(((DynamicPropertyInfo)this.PropInfo).MemberProvider, null);
            }
            else if (edFitting.PropertyOnHost)
            {
                editValue = PropInfo.GetValue(this.ConnectableHost, null);
            }
            else if (this.ConnectableHost is ConnectableProperties)
            {
                editValue = PropInfo.GetValue(null, null);
            }
            else if (!PropInfo.DeclaringType.IsAssignableFrom(this.ConnectableHost.GetType()))
            {
                editValue = PropInfo.GetValue(this.ConnectableHost.GetInstance(null), null);
            }
            else
            {
                editValue = PropInfo.GetValue(this.ConnectableHost, null);
            }

            string valueText = edFitting.DefaultText;
            bool startEdited = false;
            // The block starts edited only if StartAsEdited is set and the current value is
            // non-null; the label then shows the value's converted text instead of the default
            // text.
            if (edFitting.StartAsEdited && editValue != null)
            {
                this.SetDefaultValue(editValue, ref valueText);
                startEdited = true;
            }

            mEditLabel = new EditableLabel(this.TypeToEdit, editValue, PropInfo.Name, this.EditableFitting.TypeEditor, serviceProvider);
            mEditLabel.AllowMultiLine = this.AllowMultiLine;
            // This is the label's own initial text, captured before SetText replaces it. When the
            // edited prefix is shown, this text (with the prefix) is what ResetEditLabel receives
            // below.
            string editLabelText = mEditLabel.Text;
            // The label starts inert: not selectable, editable or reshapable. Editing is turned on
            // below only when the type converts to and from string and the property is writable.
            mEditLabel.Selectable = false;
            mEditLabel.DragsNode = true;
            mEditLabel.Editable = false;
            mEditLabel.Wrapping = false;
            mEditLabel.Reshapable = false;
            mEditLabel.Multiline = AllowMultiLine;
            mEditLabel.Resizable = true;
            mEditLabel.TransparentBackground = true;
            mEditLabel.AutoResizes = false;
            mEditLabel.AllowEdit = false;
            SetText(valueText, edFitting.StartAsEdited);
            mEditLabel.StartEditing += new CancelEventHandler(this.mEditLabel_StartEditing);
            mEditLabel.ValueChanged += new EventHandler(this.mEditLabel_ValueChanged);
            SetEditLabelColor(fitting, edFitting.StartAsEdited);

            if (edFitting.ShowEditedPrefix)
            {
                mEditLabel.AddValuePrefix(edFitting.EditedPrefix, edFitting.StartAsEdited);
                if (edFitting.StartAsEdited)
                    editLabelText = edFitting.EditedPrefix + editLabelText;
            }
            // The edit label is added now, and the base label is removed further down, so the
            // block always has one of the two.
            this.Add(mEditLabel);

            TypeConverter converter;
            if (TypeCanBeEdited(out converter))
            {
                mEditLabel.AllowEdit = PropInfo.CanWrite;

                // A stored prototype default overrides the displayed text. The string is parsed as
                // invariant first, falls back to a culture-sensitive parse, and is shown formatted
                // by the converter as an edited value.
                if (this.EditableFitting.Prototype != null && this.EditableFitting.Prototype.DefaultSet)
                {
                    object value;
                    try
                    {
                        value = converter.ConvertFromInvariantString(this.EditableFitting.Prototype.DefaultValue);
                    }
                    catch (Exception e)
                    {
                        Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, 
                            String.Format("Formatting problem likely due to older design file format: {0}", e.Message));
                        // some converters need a different format convert e.g., enum
                        value = converter.ConvertFromString(this.EditableFitting.Prototype.DefaultValue);
                    }
                    string valString = converter.ConvertToString(value);
                    SetText(valString, true);
                }
            }

            // Always lets links and edits coexist; any other style makes them exclusive, so an
            // edited fitting cannot be linked and a linked fitting cannot be edited.
            if (edFitting.EditStyle == FittingEditStyle.Always)
            {
                mAllowEditIfLinked = true;
                mAllowLinkIfEdited = true;
            }
            else
            {
                mAllowEditIfLinked = false;
                mAllowLinkIfEdited = false;
            }
            this.Remove(mLabel);

            // Set only after the label exists, because the Edited setter writes the label's font,
            // tooltip and color.
            this.Edited = edFitting.StartAsEdited;
            mEditLabel.IsSensitiveData = this.mIsSensitive;
            UpdateSensitiveText();
            mRealLabelWidth = mEditLabel.Width;

            // perform a reset to transfer the value to the host (if any)
            if (startEdited)
            {
                // With a prefix "v" and a label text "3", the label is reset to "v3"; otherwise it
                // gets the converted value text.
                ResetEditLabel(edFitting.ShowEditedPrefix ? editLabelText : valueText);
            }

            // add listeners to tracked host properties
            edFitting.DisplayNameChanged += new EventHandler(this.editableFitting_DisplayNameChanged);
            edFitting.UnderlyingValueChanged += new ValueChangedEventHander(this.editableFitting_UnderlyingValueChanged);
            edFitting.AllowEditChanged += new AllowEditEventHandler(this.editableFitting_AllowEditChanged);
        }

        /// <summary>
        /// After the base layout, the edit label is aligned with the base label's top and placed to
        /// the right of the lock image, with 2 extra units of gap when the data is sensitive.
        /// </summary>
        public override void Layout(float width)
        {
            base.Layout(width);

            if (this.mEditLabel != null)
            {
                ((GoObject)mEditLabel).Top = ((GoObject)this.Label).Top;
                mLockImage.Top = ((GoObject)mEditLabel).Top + 2;

                // if label is dirty (user has changed the prxy) make sure to restore old position
                float oldLeft = this.Left;
                float oldWidth = this.Width;
                mLockImage.Left = Label.Left;
                if (this.mIsSensitive)
                {
                    mEditLabel.Left = mLockImage.Right + 2;
                }
                else
                {
                    mEditLabel.Left = mLockImage.Right;
                }

                // If the base layout moved the block, its earlier left edge and width are
                // restored, and the collapse handle is resized to match.
                if (this.Left != oldLeft)
                {
                    this.Left = oldLeft;
                    this.Width = oldWidth;
                    if (this.Expandable)
                    {
                        this.CollapseHandle.ResetSize();
                    }
                }

                // For example, with ColumnWidth 10 and an expandable block whose handle is 12
                // wide, extraWidth is 20 + 14 = 34, and the label gets the rectangle width minus
                // 34.
                float extraWidth = ColumnWidth * 2;
                if (this.Expandable)
                    extraWidth += this.CollapseHandle.Width + 2;

                ((GoObject)mEditLabel).Width = ((GoObject)mRect).Width - extraWidth;
                float neededSize;
                // The editor may extend from the label's left edge to the out-port, or to the
                // block's right edge when there is no out-port, less RightPortMargin.
                if (this.OutPort == null)
                    neededSize = this.Right - RightPortMargin;
                else
                    neededSize = this.ConcreteOutPort.Left - RightPortMargin;
                mEditLabel.MaximumEditorWidth = neededSize - this.mEditLabel.Left;

                // A multiline label shows its revealed text and can raise the label and block
                // heights to fit it; heights are never lowered here.
                if (mEditLabel.AllowMultiLine)
                {
                    mEditLabel.Text = mEditLabel.RevealedText;
                    float newHeight = Math.Max(this.Label.Height, mEditLabel.Height);
                    this.Label.Height = newHeight;
                    if (this.Height < newHeight)
                        this.Height = newHeight;
                }
                mEditLabel.UpdateToolTip();
            }
        }

        /// <summary>
        /// Worked example: ColumnWidth 10, padding 4, no handle, label width 100, not sensitive
        /// gives 20 + 8 + 100 + 16 = 144. A wider child fitting replaces that sum, and 30 is
        /// subtracted from the result, so 144 gives 114.
        /// </summary>
        public override float GetBestWidth()
        {
            float width = ColumnWidth * 2 + (ThemeService.GeneralPadding * 2);
            if (this.Expandable)
                width += this.CollapseHandle.Width + 2;

            if (this.mEditLabel != null)
            {
                width += mRealLabelWidth + 16;
                if (this.mIsSensitive)
                {
                    width += mLockImage.Width + 2;
                }
            }

            float maxChildFittingWidth = GetMaxChildFittingWidth();
            if (maxChildFittingWidth > width)
            {
                width = maxChildFittingWidth;
            }

            return width - 30;
        }

        /// <summary>
        /// Collapse clears the label and gives it zero width; Expand refills it from mText, which
        /// SetText and ResetEditLabel keep current.
        /// </summary>
        public override void Collapse()
        {
            base.Collapse();
            this.mEditLabel.Text = "";
            ((GoObject)mEditLabel).Width = 0;
        }

        public override void Expand()
        {
            base.Expand();
            this.mEditLabel.Text = mText;
        }

        /// <summary>
        /// Points the label at the current TypeToEdit, recomputes whether it can be edited, and
        /// shows the default text in the unedited color. The Edited flag itself is not changed.
        /// </summary>
        public void RefreshTypeEditor()
        {
            this.mEditLabel.TypeToEdit = this.TypeToEdit;
            TypeConverter converter;
            this.mEditLabel.AllowEdit = TypeCanBeEdited(out converter);
            SetText(this.EditableFitting.DefaultText, false);
        }

        /// <summary>
        /// Resets this fitting back to it's default values and retains all links.
        /// </summary>
        public void ResetChanges()
        {
            // This goes through the transactional reset path, so the change is recorded. The
            // editor is then refreshed and the connection block laid out.
            this.Reset(true);
            this.RefreshTypeEditor();
            this.ConnectionBlock.Layout();
        }

        /// <summary>
        /// Sensitive or sensitive-adjacent fittings have their text masked. An edited fitting that
        /// holds a value shows that value's converted text instead of the evaluation text written
        /// by the base class.
        /// </summary>
        public override void DisplayEvaluation(EvaluationResult evalResult)
        {
            if (this.mIsSensitive || this.IsSensitiveAdjacent())
            {
                this.mEditLabel.SensitiveDataText = FittingBlock.HIDDEN_DEBUG_TEXT;
            }
            if (this.Edited && mEditLabel.EditValue != null)
            {
                base.DisplayEvaluation(evalResult);
                string valueText = string.Empty;
                SetDefaultValue(mEditLabel.EditValue, ref valueText);
                mEditLabel.Text = valueText;
            }
            else
            {
                base.DisplayEvaluation(evalResult);
            }
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
	    {
	    }

	    /// <summary>
	    /// The host is written first, then the label is marked edited and laid out with the
	    /// revealed text, and only then is the fitting notified of the new value.
	    /// </summary>
	    private void mEditLabel_ValueChanged(object sender, EventArgs e)
	    {
		    PropInfo.SetValue(this.ConnectableHost, mEditLabel.EditValue, null);			
		    ResetEditLabel(mEditLabel.RevealedText);
            this.EditableFitting.OnValueChanged(mEditLabel.EditValue);
	    }

	    /// <summary>
	    /// Marks the block edited, shows resetValue in the edited color, stores it for Expand,
	    /// re-measures the natural width, and lays out the parent.
	    /// </summary>
	    public void ResetEditLabel(string resetValue)
	    {
		    this.Edited = true;
		    SetText(resetValue, true);
            this.mText = resetValue;
            mEditLabel.Font = new Font(mEditLabel.Font, FontStyle.Regular);
            SetEditLabelColor(this.Fitting, true);
            mRealLabelWidth = mEditLabel.Width;
            BaseBlock parentNode = this.ParentNode as BaseBlock;
            if (parentNode != null)
                parentNode.Layout();
	    }

	    /// <summary>
	    /// An edit is cancelled only when editing while linked is disallowed and the in-port
	    /// currently has a connection.
	    /// </summary>
	    private void mEditLabel_StartEditing(object sender, CancelEventArgs e)
	    {
		    if (!mAllowEditIfLinked && InPort != null)
		    {
			    if (InPort.Connected)
			    {
				    e.Cancel = true;
				    return;
			    }
		    }
		    e.Cancel = false;
	    }

	    private void editableFitting_UnderlyingValueChanged(object sender, ValueChangedEventArgs e)
	    {
		    // too many side effects to call actual method
		    if (e.NewValue == null)
		    {
			    // A null underlying value clears the edit through the reset path that raises no
			    // change events.
			    Reset(false);
			    return;
		    }

            // Otherwise the label takes the new value along with its converter text, built through
            // a descriptor context on the stored service provider.
            SimpleTypeDescriptorContext context = new SimpleTypeDescriptorContext(mServiceProvider, null);
		    mEditLabel.OnValueChange(e.NewValue, ConvertHelper.GetConverterText(e.NewValue, context));
	    }

	    private void ResetMenuItem_Click(object sender, EventArgs e)
	    {
		    ResetChanges();
	    }

	    private void editableFitting_DisplayNameChanged(object sender, EventArgs e)
	    {
		    SetDisplayName(this.EditableFitting.DisplayName);
	    }

	    private void editableFitting_AllowEditChanged(object sender, AllowEditEventArgs e)
	    {
		    // This sets editability directly, whatever TypeCanBeEdited decided during Initialize
		    // or RefreshTypeEditor.
		    mEditLabel.AllowEdit = e.AllowEdit;
	    }

	    /// <summary>
	    /// Editing requires two-way conversion between the type and string. The converter is still
	    /// handed out when only one direction works.
	    /// </summary>
	    private bool TypeCanBeEdited(out TypeConverter converter)
	    {
		    converter = Descriptor.GetConverter(this.TypeToEdit);
		    if (converter == null)
		    {
			    return false;
		    }
		    else
		    {
			    return converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string));
		    }
	    }

	    protected void SetDefaultValue(object value, ref string valueText)
	    {
		    valueText = ConvertToString(value);
	    }

        /// <summary>
        /// Extended converters return their short display string for any value. A string is parsed
        /// (invariant first, then culture-sensitive) and reformatted, giving empty if it parses to
        /// null. Any other value is formatted with a context naming the host and property. Without
        /// a two-way converter, the result is empty.
        /// </summary>
        public static string ConvertToDefaultValueString(object value, Type typeToEdit, PropertyInfo propInfo, IConnectableHost connectableHost)
        {
            // set up a default value if necessary
            TypeConverter converter = Descriptor.GetConverter(typeToEdit);
            if (converter != null && converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
            {
                if (converter is ExtendedTypeConverter)
                    return ((ExtendedTypeConverter)converter).ConvertToShortDisplayString(value);

                // handle case where value is already null if string type conversion will not work
                if (value is string)
                {
                    object val;
                    try
                    {
                        val = converter.ConvertFromInvariantString((string)value);
                    }
                    catch (Exception e)
                    {
                        Diagnostic.TraceWarning(TraceCategory.SERIALIZATION, String.Format("Formatting problem likely due to older design file format: {0}", e.Message));
                        //This happens for complex types (eg. Enum) when the serialization mode is Binary.
                        val = converter.ConvertFromString((string)value);
                    }
                    if (val != null)
                        return converter.ConvertToString(val);
                }
                else
                {
                    string propName = string.Empty;
                    if (propInfo != null)
                        propName = propInfo.Name;
                    ConnectableTypeDescriptorContext context = new ConnectableTypeDescriptorContext(connectableHost, propName, connectableHost.Site);
                    if (converter is ExtendedTypeConverter)
                        return ((ExtendedTypeConverter)converter).ConvertToDisplayString(value);

                    return converter.ConvertToString(context, value);
                }
            }

            return string.Empty;
        }

        protected string ConvertToString(object value)
        {
            return ConvertToDefaultValueString(value, this.TypeToEdit, this.PropInfo, this.ConnectableHost);
        }

        /// <summary>
        /// Applies a value as if the user had entered it: the text, editor value, host property and
        /// fitting are updated in that order, and Edited is set last so the color and mask match
        /// the new text.
        /// </summary>
        public virtual void SetDefaultValue(object value)
        {
            string path = string.Empty;
            SetDefaultValue(value, ref path);
            this.SetText(path, true);
            mEditLabel.EditValue = value;
            this.PropInfo.SetValue(this.ConnectableHost, mEditLabel.EditValue, null);
            this.EditableFitting.OnValueChanged(mEditLabel.EditValue);
            this.Edited = true;
        }

        /// <summary>
        /// Re-renders the editor's current value through the converter and shows it as edited;
        /// nothing changes when the type has no converter.
        /// </summary>
        public virtual void RefreshDisplayText()
        {
            TypeConverter converter = Descriptor.GetConverter(this.TypeToEdit);
            if (converter == null)
            {
                return;
            }
            string displayText = ConvertToString(EditLabel.EditValue);
            SetText(displayText, true);
        }

        /// <summary>
        /// The reset item goes first. A separator follows it only when another visible item comes
        /// after it, and the item is enabled only when the view can resize objects.
        /// </summary>
        public override GoContextMenuStrip GetMenu(AutomationDesignerControl view)
	    {
		    GoContextMenuStrip gMenu = base.GetMenu(view);

		    // need to check whether or not view can resize before access to reset menu items.
		    bool availableToModify = view.CanResizeObjects();
		    // Add reset menu items
            gMenu.Add(0, mResetMenuItem);
            // The reset item counts as last when no other available item follows it.
            ToolStripItem lastMenu = gMenu.Items.Cast<ToolStripItem>().LastOrDefault(i => i.Available);
            if (lastMenu != mResetMenuItem)
            {
                gMenu.Add(gMenu.Items.IndexOf(mResetMenuItem) + 1, mSep1MenuItem);
            }
            mResetMenuItem.Enabled = availableToModify;
		    return gMenu;
	    }

	    public override void OnShow()
	    {
		    ContextMenu_Popup(this, EventArgs.Empty);
	    }

	    public void DoEdit() //Needed for Variable Editor
	    {
            mEditLabel.DoEdit();
	    }

        /// <summary>
        /// Evaluation output goes on the edit label, because the base label was removed in
        /// Initialize.
        /// </summary>
        protected override void SetEvalInfo(string text, Color textColor, string toolTipText)
        {
            mEditLabel.Text = text;
            mEditLabel.TextColor = textColor;
            mEditLabel.ToolTip = toolTipText;
            this.RefreshEvaluationAppearance();
        }

        /// <summary>
        /// Restores the text shown before evaluation: the edited value, the display name after a
        /// silent reset when an edited fitting has no value, or the default text when unedited.
        /// </summary>
        protected override void ClearEvaluation()
        {
            if (this.Edited)
            {
                if (mEditLabel.EditValue != null)
                {
                    string valueString = string.Empty;
                    SetDefaultValue(mEditLabel.EditValue, ref valueString);
                    // With a prefix, the text is built from the raw value's string form rather
                    // than the converter text computed just above.
                    if (this.EditableFitting.ShowEditedPrefix)
                        valueString = $"{this.EditableFitting.EditedPrefix}{mEditLabel.EditValue}";
                    this.SetText(valueString, true);
                    mEditLabel.UpdateToolTip();
                }
                else
                {
                    this.SetDisplayName(this.EditableFitting.DisplayName);
                    this.Reset(false);
                    mEditLabel.ToolTip = string.Empty;
                }
            }
            else
            {
                // While unedited, the tooltip is set to the default text as well.
                this.mEditLabel.Text = this.EditableFitting.DefaultText;
                this.mEditLabel.ToolTip = this.EditableFitting.DefaultText;
            }
            this.UpdateSensitiveText();
            this.RefreshEvaluationAppearance();
        }

        public override void EndEvaluation(bool debugStopped)
	    {
		    // The result is cleared before ClearEvaluation so that the restored text is not tied
		    // to a stale evaluation.
		    this.EvaluationResult = null;
		    this.ClearEvaluation();
		    // Sensitive appearance is refreshed only when debugging was stopped.
		    if(debugStopped)
		    {
			    this.RefreshSensitiveAppearance();
		    }
		    this.InvalidateViews();
	    }

        /// <summary>
        /// Returns the editor's current value, not a fresh read of the host property.
        /// </summary>
        public object GetEditValue()
        {
            return EditLabel.EditValue;
        }
    }
}

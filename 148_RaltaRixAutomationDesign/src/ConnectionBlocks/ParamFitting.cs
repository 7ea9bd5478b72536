/*
 * Draws one parameter of a connectable host as a row holding a name text, an editable type label
 * and a connection port bound to the host property of the same name. Edits to the name or type are
 * not applied here: they raise ParamRenaming and ParamRenamed or ParamTypeChanging and
 * ParamTypeChanged, and subscribers may cancel them or carry them out. Renames made on the
 * parameter info come back through its ParamRenamed event and re-lay out the parent block. The
 * owning block positions the row through Layout and GetBestWidth with a shared type-label width,
 * and can hide or show it with Collapse and Expand. Dispose detaches every handler the constructor
 * attached.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Serialization;
using Northwoods.Go;
using System.ComponentModel.Design;
using RaltaRix.Automation.Attributes;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Reflection;
using RaltaRix.Design;
using reflect = System.Reflection;

using DynamicMembers = RaltaRix.DynamicMembers;
using RaltaRix.Automation.Design.Services;

#endregion

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	///<summary>
	/// Represents a parameter fitting, i.e. a name/type/port representing a parameter to a <see cref="RaltaRix.Automation.ConnectableSet" />.
	///</summary>
	public class ParamFitting : RoundableBlock, IContextMenuProvider, IContextMenuValidator, IDisposable, IStyleable, IParamFitting
	{
		#region Events
		
		///<summary>
		/// Event raised when the parameter of the <see cref="ParamFitting" /> has been renamed.
		///</summary>
		public event ComponentRenameEventHandler ParamRenamed;
		
		/// <summary>
		/// Event raised when the <see cref="Type" /> of the <see cref="ParamFitting" /> is changing.
		/// </summary>
		public event CancelParamTypeChangeHandler ParamTypeChanging;
		
		/// <summary>
		/// Event raised when the <see cref="Type" /> of the <see cref="ParamFitting" /> has changed.
		/// </summary>
		public event EventHandler ParamTypeChanged;
		
		/// <summary>
		/// Event raised when the <see cref="DynamicParameterInfo.AliasName" /> of the <see cref="ParamFitting" /> is changing.
		/// </summary>
		public event CancelParamRenameHandler ParamRenaming;
		
		#endregion

		#region Fields

		/// <summary>
		/// Set once in the constructor: true for label hosts or when the designer's asset
		/// automation type is not Property. It gates name and type editing and the Cut and Delete
		/// menu commands.
		/// </summary>
		private readonly bool mCanEdit = true;
		/// <summary>
		/// Set by Collapse and cleared by Expand.
		/// </summary>
		private bool mCollapsed;
		private ExtendedGoText mParamText;
		private ConnectionPort mPort;
		private EditableLabel mTypeLabel;
		/// <summary>
		/// The type currently shown; ChangeType and ReplaceParamInfo replace it, and the type label
		/// is reset to it whenever a change is refused.
		/// </summary>
		private ParamType mParamType;
		/// <summary>
		/// Subscribed for ParamRenamed in the constructor, swapped by ReplaceParamInfo so ordering
		/// code sees the new info, and unhooked in Dispose.
		/// </summary>
		private DynamicMembers.DynamicParameterInfo mParamInfo;
		private IConnectableHost mConnectableHost;
		private IAutomationThemeService mAutomationThemeService;
		private Color mBorderColor;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ParamFitting" /> class with a dynamic parameter info that owns it, and the owning <see cref="IConnectableHost" />.
		/// </summary>
		/// <param name="paramInfo">The param info.</param>
		/// <param name="connectableHost">The connectable host.</param>
		public ParamFitting(DynamicMembers.DynamicParameterInfo paramInfo, IConnectableHost connectableHost)
		{
			// Arguments and services are checked before any field is set or handler attached, so a
			// failing constructor subscribes to nothing.
			if (paramInfo == null)
				throw new ArgumentNullException("paramInfo");

			if (connectableHost == null)
				throw new ArgumentNullException("connectableHost");

			if (connectableHost.Site == null)
				throw new ServiceNotAvailableException(typeof(ISite));

			mAutomationThemeService = connectableHost.Site.GetService(typeof(IAutomationThemeService)) as IAutomationThemeService;

			if (mAutomationThemeService == null)
				throw new ServiceNotAvailableException(typeof(IAutomationThemeService));

			mBorderColor = mAutomationThemeService.GeneralBackgroundColor;
			mConnectableHost = connectableHost;
			mParamInfo = paramInfo;
			mCanEdit = mConnectableHost is LabelHost || !(connectableHost.Site.GetService<IAutomationDesigner>(true).AssetAutomationType == AssetAutomationType.Property);

			Selectable = true;
			Deletable = true;
			DragsNode = true;
			Reshapable = false;
			Resizable = false;

			mRect.Pen = new Pen(mBorderColor);
			mRect.Selectable = false;
			mRect.Deletable = false;
			mRect.Reshapable = false;
			mRect.DragsNode = true;

			mParamText = new ExtendedGoText
							{
								Selectable = false,
								DragsNode = true,
								Editable = paramInfo.CanRename && mCanEdit,
								AutoResizes = true,
								Deletable = false,
								Text = paramInfo.AliasName,
							};
			mParamText.Font = mAutomationThemeService.GetFont(mParamText.FontSize);
			
			mParamText.TextChanging += mParamText_TextChanging;
			mParamText.TextChanged += mParamText_TextChanged;
			Add(mParamText);

			// ParamTypeConverter maps the parameter's CLR type to the ParamType value the type
			// label edits.
			mParamType = ParamTypeConverter.GetParamType(paramInfo.ParameterType);
			mTypeLabel = new EditableLabel(typeof(ParamType), mParamType, paramInfo.AliasName,
											null, connectableHost.Site)
							{
								Editable = mCanEdit,
								AllowEdit = mCanEdit,
								Deletable = false,
								Selectable = false,
								WrapChangesInTransaction = false,
							};
			mTypeLabel.Font = mAutomationThemeService.GetFont(mTypeLabel.FontSize, FontStyle.Italic);
			
			mTypeLabel.ValueChanged += mTypeLabel_ValueChanged;

			Add(mTypeLabel);

			// A rename made on the parameter info itself updates the displayed text.
			paramInfo.ParamRenamed += mParamInfo_MemberRenamed;

			//Verify that this parameter still exists before adding the fitting blocks
			var propertyInfo = Reflector.GetProperty(paramInfo.Name, mConnectableHost);

			// The port is bound to the host property found by the parameter's real Name, not its
			// alias, and is an out port when the parameter IsOut.
			mPort = new ConnectionPort(paramInfo.IsOut, propertyInfo, ComponentIdentity.Empty, connectableHost.Site);

			mPort.Tooltip = propertyInfo.PropertyType?.FullName;

			Add(mPort);

			// Theme colours are applied last, once every part it styles exists.
			this.UpdateStyle();
		}

		#endregion

		#region Properties

		///<summary>
		/// Border color.
		///</summary>
		public Color BorderColor
		{
			get
			{
				return mBorderColor;
			}
			set
			{
				// A new Pen is built only when the colour actually changes.
				if (value != mBorderColor)
				{
					mBorderColor = value;
					mRect.Pen = new Pen(mBorderColor);
				}
			}
		}
		
		///<summary>
		/// Gets the dynamic parameter info associated with this <see cref="ParamFitting" />.
		///</summary>
		public reflect::ParameterInfo ParamInfo
		{
			get { return mParamInfo; }
		}

		/// <summary>
		/// Gets the label that displays the <see cref="ParamType" />.
		/// </summary>
		public EditableLabel TypeLabel
		{
			get { return mTypeLabel; }
		}

		/// <summary>
		/// Gets the <see cref="Type" /> for this <see cref="ParamFitting" />.
		/// </summary>
		public Type ParamType
		{
			get { return mParamType.Type; }
		}

		/// <summary>
		/// Gets the <see cref="ExtendedGoText" /> representing the name of the parameter.
		/// </summary>
		public ExtendedGoText ParamText
		{
			get { return mParamText; }
		}
		
		/// <summary>
		/// Gets the <see cref="GoPort" />.
		/// </summary>
		public IConnectionPort Port
		{
			get { return mPort; }
		}

		/// <summary>
		/// Gets the horizontal spacing between <see cref="ParamFitting" />'s parts.
		/// </summary>
		protected int Spacing 
		{
			get { return mAutomationThemeService.ParameterSpacing; }
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Gets a value indicating whether the parms fitting is collapsed.
		/// </summary>
		public bool Collapsed
		{
			get
			{
				return mCollapsed;
			}
		}

		private void mParamInfo_MemberRenamed(object sender, EventArgs e)
		{
			// Reads the alias from the parameter info, then re-lays out the parent, which must be
			// a BaseBlock, because the text width may have changed.
			mParamText.SetText(mParamInfo.AliasName, false);

			((BaseBlock)ParentNode).Layout();
		}

		private void mTypeLabel_ValueChanged(object sender, EventArgs e)
		{
			// A missing EditValue falls back to the current type; a ParamType whose Type is null
			// reaches ChangeType as null and opens the type picker.
			var value = (ParamType)mTypeLabel.EditValue;

			if (value == null)
				value = mParamType;

			ChangeType(value.Type);
		}

		private void mParamText_TextChanged(object sender, EventArgs e)
		{
			// The old name comes from the parameter info, which still holds the previous alias
			// here; subscribers receive it with the new text and perform the rename.
			var oldText = mParamInfo.AliasName;

			//Complete any processing in other objects first before acting locally.
			if (ParamRenamed != null)
			{
				var args = new ComponentRenameEventArgs(this, oldText, mParamText.Text);
				ParamRenamed(this, args);
			}
		}

		private void mParamText_TextChanging(object sender, CancelTextChangeEventArgs e)
		{
			// With no subscribers every new name is accepted; otherwise a subscriber setting
			// Cancel rejects the edit.
			if (ParamRenaming != null)
			{
				var args = new CancelParamRenameArgs(mParamInfo, mParamInfo.AliasName, e.NewText, false);
				ParamRenaming(this, args);
				e.Cancel = args.Cancel;
			}
		}

		/// <summary>
		/// Attempt to change the type of this <see cref="ParamFitting" />.
		/// </summary>
		/// <param name="newType"></param>
		/// <param name="sendChangeEvent">indicates whether events will be blocked from being sent, internal use only.</param>
		public void ChangeType(Type newType, bool sendChangeEvent = true)
		{
			//if type is null, assume the request to change is to show the pick type window.
			ParamType paramType;

			// A null type means the user asked to pick one: the picker comes from the UI bridge of
			// the host's design component, and closing it without a choice restores the label and
			// returns without raising events.
			if (newType == null)
			{
				IDesignComponent designComponent = HierarchyHelper.GetDesignComponentForInstance(mConnectableHost);

				var uiBridge = designComponent.Site.GetService(typeof(IAutomationUIBridge)) as IAutomationUIBridge;

				if (uiBridge == null)
				{
					throw new ServiceNotAvailableException(typeof(IAutomationUIBridge));
				}

				var newChosenType = uiBridge.ShowPickTypeWindow();

				if (newChosenType != null)
				{
					paramType = new ParamType(newChosenType, newChosenType.Name);
				}
				else
				{
					mTypeLabel.EditValue = mParamType;
					mTypeLabel.Text = mParamType.DisplayName;

					return;
				}
			}
			else
			{
				paramType = new ParamType(newType, newType.Name);
			}

			// Choosing the same type raises nothing and only refreshes the label below.
			if (paramType.Type != mParamType.Type)
			{
				//if anyone cancels the event resets it. Otherwise changes and sets the type and displayName.
				var sendsTypeChanged = true;
				// With subscribers the type changes unless one cancels; when sendChangeEvent is
				// false nobody is asked, args.Cancel stays false and the type changes without
				// ParamTypeChanging or ParamTypeChanged.
				if (ParamTypeChanging != null)
				{
					var args = new CancelParamTypeChangeArgs(paramType.Type, false);
					if (sendChangeEvent)
					{
						ParamTypeChanging(this, args);
					}
					if (!args.Cancel)
					{
						mParamType = paramType;
						sendsTypeChanged = true;
					}
					else
					{
						sendsTypeChanged = false;
					}
				}
				else
				{
					mParamType = paramType;
				}

				//change the display on the port to reflect the new type
				mPort.Tooltip = mParamType.Type.FullName;

				// Example: changing Int32 to String with no one cancelling sets mParamType to
				// String and the tooltip to System.String, then raises ParamTypeChanged when
				// sendChangeEvent is true.
				if (sendsTypeChanged && ParamTypeChanged != null)
				{
					//This could be non-null if the concrete type for a property changes,
					//in which case it needs to be reset.
					if (mTypeLabel.Text == "Browse...")
					{
						mTypeLabel.Text = mParamType.DisplayName;
					}

					if (sendChangeEvent)
					{
						ParamTypeChanged(this, EventArgs.Empty);
					}
				}
			}

			// The label always ends on mParamType, so a cancelled change puts the old type back on
			// screen.
			mTypeLabel.EditValue = mParamType;
			mTypeLabel.Text = mParamType.DisplayName;
		}

		/// <summary>
		/// Changes the <see cref="ParamText" /> to the name specified.
		/// </summary>
		/// <param name="newName"></param>
		public void Rename(string newName)
		{
			// Empty and whitespace-only names throw ArgumentNullException as well as null.
			if (String.IsNullOrWhiteSpace(newName))
				throw new ArgumentNullException("newName");

			mParamText.SetText(newName);
		}

		/// <summary>
		/// Used when how a parameter is defined changes, i.e. when the decorator is applied in a code refresh and the
		/// new type is the same but the way it's defined changed. This avoids the bridging code from having to interogte
		/// the panel in an needlessly complex way.
		/// </summary>
		/// <param name="paramInfo"></param>
		public void ReplaceParamInfo(DynamicMembers.DynamicParameterInfo paramInfo)
		{
			if (paramInfo == null)
				throw new ArgumentNullException("paramInfo");

			//We need access to this in methods that order the params so we save it here.
			mParamInfo = paramInfo;

			//Refresh the type, name and type label from the new param info.
			mParamType = ParamTypeConverter.GetParamType(paramInfo.ParameterType);
			mParamText.Text = paramInfo.AliasName;
			mTypeLabel.EditValue = mParamType;

			var converter = new ParamTypeConverter();

			// The label text comes from ParamTypeConverter instead of DisplayName, so it matches
			// the converter's wording for the type.
			mTypeLabel.Text = (string)converter.ConvertTo(context: null, culture: null, value: mParamType, destinationType: typeof(string));

			//if parms is a set param it will have a more concrete port; 
			//following code brings it in line with current configuration

			//Instead of taking what the MemberInfo was for this the param info has to checked to see 
			//if it has become concrete.
			var property = Reflector.GetProperty(paramInfo.Name, mConnectableHost);

			mPort.MemberInfo = property;
			mPort.Tooltip = property.PropertyType?.FullName;
		}

		/// <summary>
		/// Apply new positioning for the architecture of a <see cref="ParamFitting" />.
		/// </summary>
		/// <param name="fittingWidth"></param>
		/// <param name="typeLabelWidth"></param>
		public void Layout(float fittingWidth, float typeLabelWidth)
		{
			// Example with Spacing 4, typeLabelWidth 30, mRect.Left 0 and a port 10 wide: an input
			// port spans 4 to 14, the type label starts at 18 and the name at 18 + 30 + 8 = 56.
			mRect.Width = fittingWidth;
			mPort.Center = mParamText.Center;
			mTypeLabel.Center = mParamText.Center;

			if (mPort.InputPort)
			{
				mPort.Left = mRect.Left + Spacing;
				mTypeLabel.Left = mPort.Right + Spacing;
			}
			else
			{
				// Output ports sit against the right edge and the type label moves to the left
				// edge, so with the same numbers the name starts at 4 + 30 + 8 = 42.
				mPort.Right = mRect.Right - Spacing;
				mTypeLabel.Left = mRect.Left + Spacing;
			}

			// The type-label width is passed in rather than measured, so callers can give every
			// fitting the same column and line up the names.
			mParamText.Left = mTypeLabel.Left + typeLabelWidth + Spacing * 2;
			mRect.Height = Height;

		}

		/// <summary>
		/// Get the natural (ideal) width for this <see cref="ParamFitting" />.
		/// </summary>
		/// <param name="typeLabelWidth"></param>
		/// <remarks>Base for calculations are the texts, with spacing to be used by 
		/// the <see cref="LabelsColumn">columns</see> which are relative to this probably.</remarks>
		/// <returns></returns>
		public float GetBestWidth(float typeLabelWidth)
		{
			// Example with Spacing 4, typeLabelWidth 30, text 50 wide and a port 10 wide: 4 + 30 +
			// 4 + 50 + 4 + 10 + 4 = 106.
			return Spacing + typeLabelWidth + Spacing
				   + mParamText.Width + Spacing
				   + mPort.Width + Spacing;
		}

		/// <summary>
		/// Hides <see cref="GoText" />, port and links.
		/// </summary>
		public void Collapse()
		{
			// Collapse the entire parameter so only the fitting rect is shown
			mRect.Position = Position;

			foreach (GoObject go in this)
			{
				go.Visible = false;
			}

			Visible = false;

			if (mPort != null)
			{
				// Links on the port are hidden too, so no line is left pointing at a hidden port.
				foreach (IGoLink link in mPort.Links)
				{
					var gLink = (GoLink) link;
					gLink.Visible = false;
				}
			}

			mCollapsed = true;
		}

		/// <summary>
		/// Restores <see cref="GoText" />, port and links.
		/// </summary>
		public void Expand()
		{
			foreach (GoObject go in this)
			{
				go.Visible = true;
			}

			Visible = true;

			if (mPort != null)
			{
				foreach (IGoLink link in mPort.Links)
				{
					var gLink = (GoLink) link;

					var fromPort = gLink.FromPort as GoPort;
					var toPort = gLink.ToPort as GoPort;

					if (fromPort == null || toPort == null)
					{
						return;
					}

					// make specified link only visible if both ports are also visible
					if (fromPort.Visible && toPort.Visible)
					{
						gLink.Visible = true;
					}
				}
			}

			mCollapsed = false;
		}

		#endregion

		#region Interface Implementations and Related

		/// <summary>
		/// Gets the <see cref="GoContextMenuStrip" /> for this object.
		/// </summary>
		/// <param name="view"></param>
		/// <returns></returns>
		public GoContextMenuStrip GetMenu(AutomationDesignerControl view)
		{
			// Returns an empty menu bound to the view; OnShow and AddWatchMenuItem_Click add
			// nothing.
			var contextMenuStrip = new GoContextMenuStrip(view);

			return contextMenuStrip;
		}

		/// <summary>
		/// Called before this block is shown in a context menu.
		/// </summary>
		public void OnShow()
		{
		}

		/// <summary>
		/// Event handler invoked when the add watch menu item is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddWatchMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Copy is never offered, while Cut and Delete follow mCanEdit.
		/// </summary>
		bool IContextMenuValidator.CanCopy { get { return false; } }

		bool IContextMenuValidator.CanCut { get { return mCanEdit; } }

		bool IContextMenuValidator.CanDelete { get { return mCanEdit; } }

		#endregion

		#region Disposable Implementation
		/// <summary>
		/// Perform dispose duties.
		/// </summary>
		public void Dispose()
		{
			// Each part is null-checked and nulled, so Dispose can run more than once; removing
			// the handlers stops the text, type label and parameter info from calling into a
			// disposed fitting.
			if (mParamText != null)
			{
				mParamText.TextChanging -= mParamText_TextChanging;
				mParamText.TextChanged -= mParamText_TextChanged;
				mParamText = null;
			}

			if (mTypeLabel != null)
			{
				mTypeLabel.ValueChanged -= mTypeLabel_ValueChanged;
				mTypeLabel = null;
			}

			if (mParamInfo != null)
			{
				mParamInfo.ParamRenamed -= mParamInfo_MemberRenamed;
				mParamInfo = null;
			}

			mPort = null;
			mParamInfo = null;
		}

		#endregion

		#region Style Overrides

		/// <summary>
		/// Updates the style of this chrome item.
		/// </summary>
		public void UpdateStyle()
		{
			// Base styling first, then the body text colour on both labels and the body
			// background.
			this.UpdateBaseStyle(mAutomationThemeService);

			this.TypeLabel.TextColor = mAutomationThemeService.ParamBlockBodyTextColor;
			this.ParamText.TextColor = mAutomationThemeService.ParamBlockBodyTextColor;

			this.BackColor = mAutomationThemeService.ParamBlockBodyColor;
		}
		#endregion
	}
}

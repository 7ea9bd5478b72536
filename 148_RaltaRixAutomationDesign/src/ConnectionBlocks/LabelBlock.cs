/*
 * Shows one automation label as a block whose title is the label's name, backed by the LabelHost
 * that its connectable host must be. InitializeBlock runs the base setup, gives an unnamed label
 * the first free "LabelN" name, then keeps the title and the host's LabelName and DisplayName in
 * step in both directions. Title edits are checked by OnTitleTextChanging against the other labels
 * in the same design container before OnTitleTextChanged writes them to the host with change
 * notifications. The block never takes part in execution, and RelatedChildBlocks gathers the jump
 * blocks and property blocks tied to the label's UniqueId.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Automation.Attributes;
using DesignResources = RaltaRix.Automation.Design.Properties.Resources;
using RaltaRix.Utils;

using RaltaRix.DynamicMembers;
using RaltaRix.Automation.Design.Services;
using Reflection = System.Reflection;

#endregion
using System;
using System.ComponentModel.Design;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	/// <summary>
	/// Label block allows for the creation of a major automation label for the purposes of enhancing readability of an automation.
	/// </summary>
	public class LabelBlock : BaseParamBlock, ILabelBlock
	{

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public LabelBlock()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the <see cref="RaltaRix.Automation.LabelHost" /> this block owns.
		/// </summary>
		public LabelHost LabelHost
		{
			// The cast yields null while no host is set and throws InvalidCastException if the
			// host is some other type; every member below that reads LabelHost depends on this.
			get { return (LabelHost)ConnectableHost; }
		}

		/// <summary>
		/// Gets the full name of this block, which is the name of the label.
		/// </summary>
		public override string FullName
		{
			get { return LabelHost.LabelName; }
		}

		/// <summary>
		/// Gets a value indicating whether this block requires execution; labels never do.
		/// </summary>
		public override bool RequiresExecution
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether execution is connected; always true for labels.
		/// </summary>
		public override bool ExecutionConnected
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether this block allows empty child blocks.
		/// </summary>
		protected override bool AllowEmptyChildBlocks
		{
			get { return false; }
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Gets the data port of the parameter whose name or alias name matches the given property name; null if none matches.
		/// </summary>
		/// <param name="propertyName">Name or alias name of the parameter.</param>
		/// <param name="inPort">True for an in port; False for an out port.</param>
		/// <returns></returns>
		public override IConnectionPort GetDataPort(string propertyName, bool inPort)
		{
			// Names are compared with the ordinal == operator, so a null would never match
			// anything; it is rejected up front instead.
			if (propertyName == null)
				throw new ArgumentNullException("propertyName");

			// The first fitting whose real name or, for a dynamic parameter, alias name equals
			// propertyName wins; the inPort argument plays no part in the match.
			foreach (ParamFitting fitting in mFittingList)
			{
				if (fitting.ParamInfo.Name == propertyName)
					return fitting.Port;

				var dynamicParamInfo = fitting.ParamInfo as DynamicParameterInfo;
				if (dynamicParamInfo != null && dynamicParamInfo.AliasName == propertyName)
					return fitting.Port;
			}

			return null;
		}

		/// <summary>
		/// Groups together all ConnectionBlocks that share the same label as the one this block represents. Additionally if the label is unused, but contains jump blocks, those are also returned.
		/// </summary>
		protected override IEnumerable<IConnectionBlock> RelatedChildBlocks
		{
			get
			{
				// With no host set there is nothing to match on, so an empty sequence is returned
				// instead of dereferencing null.
				if (LabelHost == null)
				{
					return Enumerable.Empty<IConnectionBlock>();
				}

				// A label with no controls of its own yields only the jump blocks whose target
				// label has this label's UniqueId.
				if (LabelHost.Controls.Count == 0)
				{
					return AutomationDocument.GetBlocks().OfType<JumpBlock>().Where(block => block.JumpHost.LabelHost.UniqueId == LabelHost.UniqueId);
				}

				// Otherwise the result also takes blocks hosted by ConnectableProperties whose
				// InstanceUniqueId is the label's UniqueId. Both queries are deferred, so the
				// document's blocks and LabelHost are read each time the sequence is enumerated,
				// not when the property is read.
				return AutomationDocument.GetBlocks().Where(block =>
				{
					var jumpBlock = block as JumpBlock;
					return ((jumpBlock != null && jumpBlock.JumpHost.LabelHost.UniqueId == LabelHost.UniqueId)
						|| (block.ConnectableHost is ConnectableProperties && block.ConnectableHost.InstanceUniqueId == LabelHost.UniqueId));
				});
			}
		}


		/// <summary>
		/// Raised by the host when its LabelName changes, so a rename made through the host also
		/// refreshes the title and resizes the block.
		/// </summary>
		private void LabelHost_LabelNameChanged(Object sender, EventArgs e)
		{
			Title.Text = LabelHost.LabelName;
			Layout();
		}

		/// <summary>
		/// Counts up from 1 until a name is free: with Label1 and Label2 taken the result is
		/// Label3, and with only Label2 taken it is Label1. The loop ends because the list of
		/// existing names is finite.
		/// </summary>
		private string GetNextLabelName()
		{
			string nextLabelName = ""; int index = 1;

			List<string> existingLabelNames = GetExistingLabelNames();

			do
			{
				nextLabelName = "Label" + index;
				index++;
			} while (existingLabelNames.Contains(nextLabelName));

			return nextLabelName;
		}

		/// <summary>
		/// Collects the names of every other LabelHost among the design container's top-level
		/// components; this block's own host is skipped so its current name never counts as a
		/// clash. ConnectableHost.Site must be set.
		/// </summary>
		private List<string> GetExistingLabelNames()
		{
			List<string> existingLabelNames = new List<string>();

			//iterate through all top level components in the container
			foreach (object component in ConnectableHost.Site.Container.Components)
			{
				if (component is LabelHost && component != LabelHost)
				{
					existingLabelNames.Add(((LabelHost)component).LabelName);
				}
			}

			return existingLabelNames;
		}

		/// <summary>
		/// The edit is bracketed by OnComponentChanging and OnComponentChanged with the DisplayName
		/// descriptor and the old and new values, so the designer's change listeners see an
		/// ordinary property edit. A missing service throws ServiceNotAvailableException before
		/// anything is changed.
		/// </summary>
		protected override void OnTitleTextChanged()
		{
			//Inform the component change service
			IComponentChangeService componentChangeSvc = this.ConnectableHost.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if(componentChangeSvc == null)
				throw new ServiceNotAvailableException(typeof(IComponentChangeService));
			
			var descriptor = System.ComponentModel.TypeDescriptor.GetProperties(LabelHost)["DisplayName"];
			componentChangeSvc.OnComponentChanging(LabelHost, descriptor);

			//change the display name of the label.
			var oldName = LabelHost.DisplayName;
			// Title.Text is the source here; SetLabelName and InitializeBlock set the title first
			// and then call this method.
			LabelHost.DisplayName = Title.Text;

			componentChangeSvc.OnComponentChanged(LabelHost, descriptor, oldName, LabelHost.DisplayName);
			
			// The new title can be wider or narrower, so the block is laid out again.
			Layout();
		}

		/// <summary>
		/// The duplicate check is case-sensitive and covers only other labels, so "label1" is
		/// accepted beside "Label1" and keeping the current name passes. Empty or whitespace-only
		/// names are refused with a message box.
		/// </summary>
		protected override void OnTitleTextChanging(string newText, string oldText, out bool cancel)
		{
			if (string.IsNullOrWhiteSpace(newText))
			{
				MessageBox.Show("Name of Label cannot be empty.", "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
				cancel = true;
			}
			else if (GetExistingLabelNames().Contains(newText))
			{
				MessageBox.Show("A Label of this name already exists.", "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error);
				cancel = true;
			}
			else
			{
				cancel = false;
			}
		}

		/// <summary>
		/// Override to return this block's structure for persistence.
		/// </summary>
		/// <returns></returns>
		protected override DynamicParameterInfo[] GetParameters()
		{
			// Persistence uses the host's full parameter list, the same set GetAllParameters
			// returns.
			return LabelHost.GetParameters();
		}

		/// <summary>
		/// Returns all parameters of the label host.
		/// </summary>
		/// <returns>Returns all "connectable" parameters from the set</returns>
		protected override DynamicParameterInfo[] GetAllParameters()
		{
			// Identical to GetParameters, so the persisted and connectable parameter sets of a
			// label never differ.
			return LabelHost.GetParameters();
		}

		/// <summary>
		/// Get the path to the embedded icon for the block.
		/// </summary>
		/// <returns></returns>
		protected override string GetImageLocation()
		{
			return "RaltaRix.Automation.Design.ConnectionBlocks.Run.ico";
		}

		/// <summary>
		/// Returns the member info that indicates that Run execution has been completed.
		/// </summary>
		/// <returns></returns>
		protected override System.Reflection.MemberInfo GetExecutionMember()
		{
			// Binds completion to the host's public Complete event; GetEvent returns null if
			// LabelHost has no such event.
			return typeof(LabelHost).GetEvent("Complete");
		}

        /// <summary>
		/// Override in derived classes to return the id used to find usages. For example the find usages on port will pass the MemberComponentId of the port to the find usages service. This results in a slightly different data set of usages compared to providing the instance unique id to the find usages service.
		/// </summary>
		protected override ComponentIdentity GetFindUsagesId()
		{
			// Find-usages searches by the label's UniqueId, the same id that RelatedChildBlocks
			// matches jump and property blocks on.
			return LabelHost.UniqueId;
		}
        
		/// <summary>
		/// Initializes an instance of this class with an owner connectable host.
		/// </summary>
		/// <param name="connectableHost">Owning <see cref="IConnectableHost" /> that this block is owned by.</param>
		/// <param name="serviceProvider">Container to use to acquire services.</param>
		/// <param name="initialCreate">True if this block is being initialized for the first time; False if the block is being re-initialize or maybe loaded.</param>
		public override void InitializeBlock(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
		{
			// Base initialization must come first, because it sets the ConnectableHost that
			// LabelHost casts.
			base.InitializeBlock(connectableHost, serviceProvider, initialCreate);

			//give the label a unique name if it has none yet
			if (String.IsNullOrEmpty(LabelHost.LabelName))
			{
				// Only an empty name is replaced; a name loaded with the design is kept as it is.
				LabelHost.LabelName = GetNextLabelName();
			}

			Title.SetText(LabelHost.LabelName, false);

			//keep the title in sync with the label name
			LabelHost.LabelNameChanged += LabelHost_LabelNameChanged;

			// Copies the title into the host's DisplayName through the change service, so
			// DisplayName matches LabelName from the start, including for a freshly generated
			// name.
			OnTitleTextChanged();
		}

		/// <summary>
		/// Update the styling at runtime for this block.
		/// </summary>
		public override void UpdateStyle()
		{
			base.UpdateStyle();

			// Borders take the general theme values while the background and title text reuse the
			// method header colours.
			BorderColor = mAutomationThemeService.GeneralBorderColor;
			BorderWidth = mAutomationThemeService.GeneralBorderWidth;

			mBackColor = mAutomationThemeService.MethodHeaderColor;
			Title.TextColor = mAutomationThemeService.MethodHeaderTitleTextColor;
		}

		#endregion

		#region ILabelBlock Implementation and Related

		/// <summary>
		/// Gets or sets the name of the label.
		/// </summary>
		public string LabelName
		{
			get
			{
				return LabelHost.LabelName;
			}
			set
			{
				// Writes straight to the host, without the empty and duplicate checks that title
				// edits go through in OnTitleTextChanging.
				LabelHost.LabelName = value;
			}
		}

		/// <summary>
		/// Sets the title of the block to the given name and applies it to the label.
		/// </summary>
		/// <param name="name"></param>
		public void SetLabelName(string name)
		{
			// The title is set before OnTitleTextChanged runs because that method reads Title.Text
			// as the new DisplayName.
			Title.SetText(name, true);
			OnTitleTextChanged();
		}

		#endregion

		#region IObjectPosition Implementation and Related
		/// <summary>
		/// Interface implementation to resolve ambiguous non-override with same signature.
		/// </summary>
		float IObjectPosition.Left { get { return base.Left; } set { base.Left = value; } }

		/// <summary>
		/// Interface implementation to resolve ambiguous non-override with same signature.
		/// </summary>
		float IObjectPosition.Top { get { return base.Top; } set { base.Top = value; } }

		/// <summary>
		/// Interface implementation to resolve ambiguous non-override with same signature.
		/// </summary>
		float IObjectPosition.Right { get { return base.Right; } set { base.Right = value; } }

		/// <summary>
		/// Interface implementation to resolve ambiguous non-override with same signature.
		/// </summary>
		float IObjectPosition.Bottom { get { return base.Bottom; } set { base.Bottom = value; } }

		/// <summary>
		/// Interface implementation to resolve ambiguous non-override with same signature.
		/// </summary>
		float IObjectPosition.Width { get { return base.Width; } set { base.Width = value; } }

		/// <summary>
		/// Interface implementation to resolve ambiguous non-override with same signature.
		/// </summary>
		float IObjectPosition.Height { get { return base.Height; } set { base.Height = value; } }
		#endregion
	}
}

/*
 * Builds and saves the master type attribute dictionary for WinForms. A static entry point
 * constructs the dictionary, lets the base class run generation against the content bridge
 * service, and then saves it to the master file named for WinForms. The base class is given the
 * root type Control and a list of property names to ignore. It calls back into
 * AddSyntheticsForControlType to learn which synthetic attributes each control type gets on top of
 * its properties.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Torrovio.Xray;
using RaltaRix.Services;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
	public class WinformsMasterTypeAttributeDictionary : MasterTypeAttributeDictionaryBase
	{
		private static string JSON_FILE_NAME = TypeAttributeDictionary.GetMasterFileName("WinForms");
		/// <summary>
		/// Handed to the base constructor as the property names to ignore during generation.
		/// </summary>
		private static readonly string[] sIgnorePropertyNames = new string[]
			{
				"AccessibilityObject",
				"BackgroundImage",
				"BecomingActiveControl",
				"BindingContext",
				"CachedImeMode",
				"CacheTextInternal",
				"CanAccessProperties",
				"CanRaiseEventsInternal",
				"CaptureInternal",
				"Capture",
				"ContainsFocus",
				"ContextMenuStrip",
				"Controls",
				"Created",
				"CreatedParams",
				"CurrentImeContextMode",
				"Cursor",
				"DataBindings",
				"DefaultCursor",
				"DefaultFont",
				"DefaultRightToLeft",
				"DeviceDpi",
				"DesignMode",
				"DisableImeModeChangedCount",
				"Disposing",
				"DoubleBufferingEnabled",
				"DpiAwarenessContext",
				"Enabled",
				"Focused",
				"Font",
				"FontHandle",
				"Handle",
				"HostedInWin32DialogManager",
				"ImeSupported",
				"ImeWmCharsToIgnore",
				"InvokeRequired",
				"IsActiveX",
				"IsContainerControl",
				"IsCurrentlyBeingScaled",
				"IsDisposed",
				"IsIEParent",
				"IsHandleCreated",
				"IsLayoutSuspended",
				"LayoutEngine",
				"ModifierKeys",
				"MouseButtons",
				"MousePosition",
				"Parent",
				"RecreatingHandle",
				"Region",
				"Site",
				"Tag",
				"TopLevelControl",
				"Visible",
				"WindowTarget",
				"InternalHandle",
				"HandleInternal",
				"IsWindowObscured",
				"Lines",
				"IsDefault",
				"DropTargetManager",

				// Not interesting for Form
				"ActiveForm",
				"ActiveMdiChild",
				"DesktopLocation",
				"MdiChildren",
				"WindowState",
				"HorizontalScroll",
				"VerticalScroll",
				"ActiveControl",
				"CurrentAutoScaleDimensions"
			};

		/// <summary>
		/// Generation must finish before Save writes to FileName. Any exception from either step is
		/// written to the console with its stack trace and turns into a false result, so callers
		/// only ever see success or failure.
		/// </summary>
		public static bool GenerateMasterTAD(IProjectXrayContentBridgeService service)
		{
			string MethodName = ClassName + ".GenerateMasterTAD";
			Console.WriteLine(MethodName + ": Generating new WinForms master TAD");
			try
			{
				var wmdta = new WinformsMasterTypeAttributeDictionary();
				wmdta.Generate(service);
				Console.WriteLine(MethodName + ": WinForms master TAD generation complete.");
				Console.WriteLine(string.Format(MethodName + ": {0} total properties added from {1} types", wmdta.PropertiesAdded, wmdta.TypesAdded));
				wmdta.Save();
				Console.WriteLine(MethodName + ": TAD saved to " + wmdta.FileName);
				return true;
			}
			catch (Exception exp)
			{
				Console.WriteLine(string.Format("{0}: {1} while generating WinForms master TAD: {2}", MethodName, exp.GetType(), exp.Message));
				Console.WriteLine(exp.StackTrace);
			}
			return false;
		}

		private const string ClassName = "WinformsMasterTypeAttributeDictionary";

		/// <summary>
		/// The constructor is private, so GenerateMasterTAD is the only way to create and fill an
		/// instance.
		/// </summary>
		private WinformsMasterTypeAttributeDictionary() : base(JSON_FILE_NAME, sIgnorePropertyNames, typeof(Control))
		{
		}

		/// <summary>
		/// Every type gets the five "Initial" attributes and RealTypeName, and the rest depends on
		/// the exact type. Example: Form gets those six plus the six container attributes, 12 in
		/// all, but no child index or z-order.
		/// </summary>
		protected override List<SyntheticTypeAttribute> AddSyntheticsForControlType(Type controlType)
		{
			var synthetics = new List<SyntheticTypeAttribute>();
			synthetics.Add(new SyntheticTypeAttribute("Initial Text", true));
			synthetics.Add(new SyntheticTypeAttribute("Initial Height", true));
			synthetics.Add(new SyntheticTypeAttribute("Initial Width", true));
			synthetics.Add(new SyntheticTypeAttribute("Initial X", true));
			synthetics.Add(new SyntheticTypeAttribute("Initial Y", true));
			synthetics.Add(new SyntheticTypeAttribute(WinFormSynthetics.RealTypeName));
			// Child index and z-order are computed by WinFormSynthetics from the control's parent,
			// so they are not listed for Form.
			if (!controlType.Equals(typeof(Form)))
			{
				synthetics.Add(new SyntheticTypeAttribute(WinFormSynthetics.ChildIndex));
				synthetics.Add(new SyntheticTypeAttribute(WinFormSynthetics.InitialChildIndex, true));
				synthetics.Add(new SyntheticTypeAttribute(WinFormSynthetics.ZOrder, true));
			}
			if (controlType.Equals(typeof(TabPage)))
			{
				synthetics.Add(new SyntheticTypeAttribute(WinFormSynthetics.TabPageIndex));
			}
			if (controlType.Equals(typeof(Panel)))
			{
				// Only Panel itself, matched by exact type, gets the caption attribute, with
				// string.Empty as its second argument.
				synthetics.Add(new SyntheticTypeAttribute(WinFormSynthetics.UltraTabPageCaption, string.Empty));
			}
			if (controlType.Equals(typeof(LinkLabel)))
			{
				// This literal equals WinFormSynthetics.LinkLabelLinks.
				synthetics.Add(new SyntheticTypeAttribute("Link Label Links"));
			}
			// IsSubclassOf excludes the type itself, so ScrollableControl is not matched but
			// subclasses such as Panel and Form are. TabControl, GroupBox and MdiClient do not
			// derive from ScrollableControl, so they are named outright.
			if (controlType.IsSubclassOf(typeof(ScrollableControl))
				|| controlType.Equals(typeof(TabControl))
				|| controlType.Equals(typeof(GroupBox))
				|| controlType.Equals(typeof(MdiClient))
				|| controlType.IsSubclassOf(typeof(Panel)))
			{
				// container
				synthetics.Add(new SyntheticTypeAttribute("Child Count"));
				synthetics.Add(new SyntheticTypeAttribute("Child Names"));
				synthetics.Add(new SyntheticTypeAttribute("Container Color"));
				synthetics.Add(new SyntheticTypeAttribute("Container Depth"));
				synthetics.Add(new SyntheticTypeAttribute("Container RealTypeNames"));
				synthetics.Add(new SyntheticTypeAttribute("Container First Control Text"));
			}
			return synthetics;
		}
	}
}

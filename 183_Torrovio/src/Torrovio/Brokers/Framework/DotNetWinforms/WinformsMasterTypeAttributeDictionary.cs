/*
 * Builds and saves the master type attribute dictionary for WinForms. GenerateMasterTAD is the
 * only entry point: it creates the private instance, runs the inherited Generate against the
 * content bridge service, then saves, and reports progress and any exception to the console. The
 * base class is given the master file name, the property names to exclude, and Control as the root
 * type. It calls back into AddSyntheticsForControlType to attach the synthetic attributes each
 * control type should carry, using the names defined by WinFormSynthetics plus several literal
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using Torrovio.Xray;
using System.Diagnostics;
using Torrovio.Interop;
using Torrovio.Xray.Service;
using RaltaRix.Services;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
  /// <summary>
  /// Class is responsible for creating master TAD files using the tools provided by the Xray TypeAttributeDictionary Base class.
  /// This is done because Master TAD files contain ALL known attributes for a class type, allowing for Xray to find the best element
  /// even if the TAD File at run time was created from a previous version of an application.
  /// </summary>
  public class WinformsMasterTypeAttributeDictionary : MasterTypeAttributeDictionaryBase
  {
    #region Private Data Members
    private const string ClassName = nameof(WinformsMasterTypeAttributeDictionary);
    /// <summary>
    /// Resolved once from the "WinForms" key, so every instance writes to the same master file
    /// name.
    /// </summary>
    private static string JSON_FILE_NAME = TypeAttributeDictionary.GetMasterFileName("WinForms");
    /// <summary>
    /// Properties excluded from the generated dictionary; the list is handed unchanged to the base
    /// constructor.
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
      "ActiveForm",
      "ActiveMdiChild",
      "DesktopLocation",
      "MdiChildren",
      "WindowState",
      "HorizontalScroll",
      "VerticalScroll",
      "ActiveControl",
      "CurrentAutoScaleDimensions",
    };
    #endregion Private Data Members

    /// <summary>
    /// Master TAD Generation
    /// </summary>
    /// <returns>true is successful, false otherwise</returns>
    public static bool GenerateMasterTAD(IProjectXrayContentBridgeService service)
    {
      // Generate must run before Save, because the counts printed and the file written both come
      // from the populated instance. Any exception from either step is caught, printed with its
      // stack trace, and turned into a false return.
      string methodName = nameof(WinformsMasterTypeAttributeDictionary) + "." + nameof(GenerateMasterTAD);
      Console.WriteLine($"{methodName}: Generating new WinForms master TAD");

      try
      {
        WinformsMasterTypeAttributeDictionary wmtye = new WinformsMasterTypeAttributeDictionary();
        wmtye.Generate(service);
        Console.WriteLine($"{methodName}: WinForms master TAD generation complete.");
        Console.WriteLine($"{methodName}: {wmtye.PropertiesAdded} total properties added from {wmtye.TypesAdded} types");

        // Save our file out
        wmtye.Save();
        Console.WriteLine($"{methodName}: TAD saved to {wmtye.FileName}");

        return true;
      }
      catch (Exception ex)
      {
        Console.WriteLine($"{methodName}: {ex.GetType()} while generating WinForms master TAD: {ex.Message}");
        Console.WriteLine(ex.StackTrace);
      }

      return false;
    }

    #region Constructors
    /// <summary>
    /// Private so that instances are only created through GenerateMasterTAD; Control is passed as
    /// the root type the base class generates from.
    /// </summary>
    private WinformsMasterTypeAttributeDictionary()
      : base(JSON_FILE_NAME, sIgnorePropertyNames, typeof(Control))
    {
    }
    #endregion Constructors

    /// <summary>
    /// Attributes created with allowUpdates may change after they are first recorded, while the
    /// others are fixed. Every type gets the Initial Text/Height/Width/X/Y entries and the real
    /// type name. Type checks use exact equality except for the two IsSubclassOf tests. As a
    /// result, a class derived from TabPage or LinkLabel does not receive the TabPageIndex or
    /// LinkLabelLinks attributes.
    /// </summary>
    protected override List<SyntheticTypeAttribute> AddSyntheticsForControlType(Type controlType)
    {
      const bool allowUpdates = true;

      List<SyntheticTypeAttribute> syntheticTypeAttributes = new List<SyntheticTypeAttribute>();
      syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Initial Text", allowUpdates));
      syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Initial Height", allowUpdates));
      syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Initial Width", allowUpdates));
      syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Initial X", allowUpdates));
      syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Initial Y", allowUpdates));
      syntheticTypeAttributes.Add(new SyntheticTypeAttribute(WinFormSynthetics.RealTypeName));
      
      // A Form is excluded from child index and z-order because those values come from a parent's
      // Controls collection.
      if (!controlType.Equals(typeof(Form)))
      {
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute(WinFormSynthetics.ChildIndex));
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute(WinFormSynthetics.InitialChildIndex, allowUpdates));
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute(WinFormSynthetics.ZOrder, allowUpdates));
      }

      // add type specific synthetic properties
      if (controlType.Equals(typeof(TabPage)))
      {
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute(WinFormSynthetics.TabPageIndex));
      }
      if (controlType.Equals(typeof(Panel)))
      {
        // Attached to plain Panel only, with an empty string as the second argument; derived
        // panels do not receive it.
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute(WinFormSynthetics.UltraTabPageCaption, string.Empty));
      }
      if (controlType.Equals(typeof(LinkLabel)))
      {
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute(WinFormSynthetics.LinkLabelLinks));
      }

      // Decides which types count as containers. Panel itself qualifies through ScrollableControl,
      // as do Form and anything else derived from ScrollableControl. TabControl, GroupBox and
      // MdiClient are listed explicitly. A FlowLayoutPanel, for example, gains the child and
      // container attributes but not the UltraTabPage caption.
      if (controlType.IsSubclassOf(typeof(ScrollableControl)) ||
          controlType.Equals(typeof(TabControl)) ||
          controlType.Equals(typeof(GroupBox)) ||
          controlType.Equals(typeof(MdiClient)) ||
          controlType.IsSubclassOf(typeof(Panel)))
      {
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Child Count"));
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Child Names"));

        syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Container Color"));
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Container Depth"));
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Container RealTypeNames"));
        syntheticTypeAttributes.Add(new SyntheticTypeAttribute("Container First Control Text"));
      }

      return syntheticTypeAttributes;
    }
  }
}

/*
 * Runs a modal editor over a copy of an adapter events configuration: the user checks target types
 * on the left, ticks monitored events for the selected type, sets that type's default masking, and
 * clears per-control masking overrides. Three parallel static arrays drive everything by node
 * index: TargetTypes gives the full type name stored in the configuration, TypeNames the label
 * shown, and EventsForType the events offered. Selecting a type node rebuilds the events list, the
 * masking options and the override list from the working configuration. Programmatic check changes
 * raise AfterCheck with TreeViewAction.Unknown, which the handlers ignore, so code that checks
 * nodes itself also updates the dependent controls. The mIgnoreCheckStateChange flag keeps
 * code-driven changes to the masking check box from being written back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Events;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Design.Events
{
  /// <summary>
  /// Edits are made on the copy held in mConfiguration, and callers read the result through the
  /// Configuration property after the dialog closes.
  /// </summary>
  public class AdapterEventsConfigurationEditorForm : Form
  {
    /// <summary>
    /// Working configuration that every handler reads and writes; the parameterised constructor
    /// replaces the one built by the default constructor.
    /// </summary>
    private readonly AdapterEventsConfiguration mConfiguration;
    /// <summary>
    /// Set around code that changes cbEnableMasking so that cbEnableMasking_CheckedChanged returns
    /// at once instead of writing masking settings for the selected type.
    /// </summary>
    private bool mIgnoreCheckStateChange;
    /// <summary>
    /// Used when masking is first enabled and whenever the stored mask character is null or empty.
    /// </summary>
    private const string DEFAULT_MASK_CHAR = "*";

    #region Constructor

    /// <summary>
    /// Builds the controls and adds one type node per TargetTypes entry, labelled from TypeNames at
    /// the same index, so both arrays must keep the same length and order.
    /// </summary>
    public AdapterEventsConfigurationEditorForm()
    {
      InitializeComponent();

      // Empty starting configuration; when the other constructor is used it runs this one first
      // and then overwrites this field with its clone.
      mConfiguration = new AdapterEventsConfiguration(null);

      //populate the target types
      tvTargetTypes.Nodes.Clear();
      // Node index equals array index, which SelectedType and EventsForType lookups rely on later.
      for (int lNodeIndex = 0; lNodeIndex < TargetTypes.Length; lNodeIndex++)
      {
        tvTargetTypes.Nodes.Add(TypeNames[lNodeIndex]);
      }
    }

    /// <summary>
    /// Chains to the default constructor first, so the type nodes exist before their check states
    /// are set here.
    /// </summary>
    public AdapterEventsConfigurationEditorForm( AdapterEventsConfiguration configuration ) : this()
    {
      // Edits go to the object returned by Clone, not to the reference passed in.
      mConfiguration = (AdapterEventsConfiguration) configuration.Clone();

      //get the existing configuration and select the appropriate target type nodes
      for ( int lNodeIndex = 0; lNodeIndex < TargetTypes.Length; lNodeIndex++)
      {
        var lTargetType = TargetTypes[lNodeIndex];

        // Only whether an entry exists matters here, so the entry itself is discarded.
        if (mConfiguration.TryGetTypeConfiguration(lTargetType, out var _))
        {
          // Setting Checked from code raises AfterCheck with TreeViewAction.Unknown, which
          // tvTargetTypes_AfterCheck ignores, so loading does not disable any events.
          tvTargetTypes.Nodes[lNodeIndex].Checked = true;
        }
      }

      // Selecting the first node raises AfterSelect, which fills the events list, the masking
      // options and the override list for it.
      tvTargetTypes.SelectedNode = tvTargetTypes.Nodes[0];
    }

    #endregion

    #region Properties

    /// <summary>
    /// Returns the working copy itself, so edits already made remain in it whatever dialog result
    /// follows.
    /// </summary>
    public AdapterEventsConfiguration Configuration
    {
      [System.Diagnostics.DebuggerStepThrough]
      get{ return mConfiguration; }
    }

    /// <summary>
    /// Maps the selected node to its full type name, for example index 4 gives
    /// "RaltaRix.Adapters.Targets.IComboBoxTarget"; all configuration calls use this string as the
    /// key.
    /// </summary>
    protected string SelectedType
    {
      get
      {
        // With nothing selected the empty string is returned instead of an index lookup.
        if ( tvTargetTypes.SelectedNode == null )
        {
          return String.Empty;
        }

        return TargetTypes[tvTargetTypes.SelectedNode.Index];
      }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Double-click toggles the check itself, and because a code-set check is ignored by
    /// tvTargetTypes_AfterCheck this handler does the enabling and refresh work directly.
    /// </summary>
    private void tvTargetTypes_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      e.Node.Checked = !e.Node.Checked;
      tvEvents.Enabled = e.Node.Checked;
      if (!e.Node.Checked)
      {
        // The node is selected first so that SelectedType names this type when its events are
        // disabled.
        tvTargetTypes.SelectedNode = e.Node;
        DeselectAllEventsForCurrentType();
      }

      UpdateOptionsFromConfiguration();
      UpdateOverridingControls();
    }

    /// <summary>
    /// The toggle is made in code, which AfterCheck would ignore, so the handler is called directly
    /// with ByMouse to pass its user-action filter and record the change.
    /// </summary>
    private void tvEvents_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      e.Node.Checked = !e.Node.Checked;
      tvEvents_AfterCheck(sender, new TreeViewEventArgs(e.Node, TreeViewAction.ByMouse));
    }

    /// <summary>
    /// A new type invalidates all three dependent views, so each is rebuilt from the working
    /// configuration.
    /// </summary>
    private void tvTargetTypes_AfterSelect(object sender, TreeViewEventArgs e)
    {
      UpdateEventsListFromConfiguration();
      UpdateOptionsFromConfiguration();
      UpdateOverridingControls();
    }

    /// <summary>
    /// Refills the list of controls whose own masking settings override the selected type's
    /// default; the list stays empty for an unchecked type or a configuration without an adapter.
    /// </summary>
    private void UpdateOverridingControls()
    {
      lbOverridingControls.Items.Clear();
      // The list is emptied, so nothing can be selected and the remove button must start disabled.
      btnRemoveOverride.Enabled = false;

      if ( tvTargetTypes.SelectedNode.Checked == false )
      {
        return;
      }

      if ( mConfiguration.Adapter == null )
      {
        return;
      }
      // The name is not assembly-qualified, so Type.GetType searches only the calling assembly and
      // the core library.
      var lType = Type.GetType(SelectedType);

      // BeginUpdate and EndUpdate wrap the recursive fill so the list box redraws once.
      lbOverridingControls.BeginUpdate();

      AddOverridingControls( mConfiguration.Adapter.Controls, lType );

      lbOverridingControls.EndUpdate();
    }

    /// <summary>
    /// Walks the control tree depth first, listing MatchControl instances that set either masking
    /// option and whose allowed target type matches the given type.
    /// </summary>
    private void AddOverridingControls( ControlList controls, Type type )
    {
      foreach ( IControl lControl in controls )
      {
        // A control counts as overriding only when at least one of its two masking options is
        // something other than Ignore.
        if ( ( lControl.MaskEventText != MaskEventOption.Ignore ) || ( lControl.MaskEventValue != MaskEventOption.Ignore ) )
        {
          if ( lControl is MatchControl )
          {
						//the target type is obtained through a non-public method, so guard against failures.
            try
            {
              // Looks the method up by name among non-public instance methods; a null result means
              // the control is skipped without error.
              var lMethodInfo = lControl.GetType().GetMethod( "GetAllowedTargetType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
              
              if (lMethodInfo != null )
              {
                Type lTargetType = (Type) lMethodInfo.Invoke( lControl, null );

                // Exact match first; otherwise a target type that implements an interface with the
                // selected type's simple name also counts, for example a class implementing
                // IButtonTarget when Button is selected.
                if ( lTargetType == type )
                {
                  lbOverridingControls.Items.Add( lControl );
                }
                else
                {
                  // GetInterface matches on the simple name here, without the namespace.
                  if ( lTargetType.GetInterface( type.Name ) != null )
                  {
                    lbOverridingControls.Items.Add( lControl );
                  }
                }
              }
            }
            catch (Exception exc )
            {
              // The failure is only traced as a warning; the loop goes on to recurse into this
              // control's children and then the next sibling.
              Diagnostic.TraceWarning( TraceCategory.ADAPTERS, "Exception when getting allowed target type of control " + lControl.Name + ": " + exc );
            }
          }       
        }

        //recurse into nested controls. Do this last to preserve the ordering.
        AddOverridingControls( lControl.Controls, type );
      }
    }

    /// <summary>
    /// Applies a user check or uncheck of a target type to the events tree, the option groups and
    /// the override list.
    /// </summary>
    private void tvTargetTypes_AfterCheck(object sender, TreeViewEventArgs e)
    {
      // Only keyboard and mouse actions are handled; checks set from code arrive as
      // TreeViewAction.Unknown and fall through untouched.
      if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse){
      if ( tvTargetTypes.SelectedNode != e.Node )
      {
        // Selecting the node raises AfterSelect, which reloads events and options, and makes
        // SelectedType refer to the node just toggled before anything below uses it.
        tvTargetTypes.SelectedNode = e.Node;
      }

      // The three panels follow the check state, so an unchecked type cannot be edited.
      bool lNodeChecked = e.Node.Checked;
      tvEvents.Enabled = lNodeChecked;
      grpOptions.Enabled = lNodeChecked;
      grpOverrides.Enabled = lNodeChecked;

      if (!lNodeChecked)
      {
        // Unchecking removes every enabled event for the type and resets the masking controls; the
        // reset goes through ClearMaskingOptions, which suppresses the CheckedChanged write-back.
        DeselectAllEventsForCurrentType();

        ClearMaskingOptions();
      }

      UpdateOverridingControls();
    }
    }
    
    /// <summary>
    /// Writes a single event's check state into the configuration under the selected type, using
    /// the node text as the event name.
    /// </summary>
    private void tvEvents_AfterCheck(object sender, TreeViewEventArgs e)
    {
      // The filter keeps the programmatic checks made while rebuilding the list in
      // UpdateEventsListFromConfiguration from being written back.
      if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse){
      string lEventName = e.Node.Text;
      if ( e.Node.Checked )
      {
        mConfiguration.EnableEvent( SelectedType, lEventName );
      }
      else
      {
        mConfiguration.DisableEvent( SelectedType, lEventName );
      }
    }
    }

    /// <summary>
    /// Switches the background colour so a disabled events tree looks greyed out.
    /// </summary>
    private void tvEvents_EnabledChanged(object sender, EventArgs e)
    {
      if (tvEvents.Enabled)
      {
        tvEvents.BackColor = SystemColors.Window;
      }
      else
      {
        tvEvents.BackColor = SystemColors.Control;
      }
    }

    /// <summary>
    /// A right-click selects the node under the mouse so the context menu acts on it.
    /// </summary>
    private void tvEvents_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        tvEvents.SelectedNode = e.Node;
      }
    }

    /// <summary>
    /// Selecting here raises AfterSelect, so the context menu's actions apply to the right-clicked
    /// type.
    /// </summary>
    private void tvTargetTypes_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        tvTargetTypes.SelectedNode = e.Node;
      }
    }

    /// <summary>
    /// Checking the node from code does not run tvTargetTypes_AfterCheck, so the events tree is
    /// enabled here before every event for the type is enabled.
    /// </summary>
    private void miEnableAllEventsForType_Click(object sender, EventArgs e)
    {
      if ( tvTargetTypes.SelectedNode == null )
      {
        return;
      }

      tvTargetTypes.SelectedNode.Checked = true;
      tvEvents.Enabled = true;
      SelectAllEventsForCurrentType();
    }

    /// <summary>
    /// Events are disabled while the node is still selected, then the node is unchecked from code
    /// and the events tree disabled by hand.
    /// </summary>
    private void miDisableAllEventsForType_Click(object sender, EventArgs e)
    {
      DeselectAllEventsForCurrentType();
      tvTargetTypes.SelectedNode.Checked = false;
      tvEvents.Enabled = false;
    }

    private void miSelectAllEvents_Click(object sender, EventArgs e)
    {
      SelectAllEventsForCurrentType();
    }

    private void miDeselectAllEvents_Click(object sender, EventArgs e)
    {
      DeselectAllEventsForCurrentType();
    }

    /// <summary>
    /// Checks every type node from code and then enables every listed event for every type.
    /// </summary>
    private void miEnableAllEventsForAllTypes_Click(object sender, EventArgs e)
    {
      foreach ( TreeNode lNode in tvTargetTypes.Nodes )
      {
        lNode.Checked = true;
      }
      
      SelectAllEvents();
      tvEvents.Enabled = true;
    }

    /// <summary>
    /// Unchecks every type node from code and removes all events for every type.
    /// </summary>
    private void miDisableAllEventsForAllTypes_Click(object sender, EventArgs e)
    {
      foreach ( TreeNode lNode in tvTargetTypes.Nodes )
      {
        lNode.Checked = false;
      }
      DeselectAllEvents();
      tvEvents.Enabled = false;
    }

    #region Event List Management

    /// <summary>
    /// Rebuilds the events tree for the selected type from EventsForType at the node's index,
    /// checking each event that the configuration reports as enabled.
    /// </summary>
    private void UpdateEventsListFromConfiguration()
    {
      tvEvents.BeginUpdate();
      
      // The try/finally makes EndUpdate run on the early return as well as on the normal path.
      try
      {
        tvEvents.Nodes.Clear();

        if ( tvTargetTypes.SelectedNode == null )
        {
          return;
        }

        // The tree's enabled state follows the type's check state, which also switches its
        // background colour.
        tvEvents.Enabled = tvTargetTypes.SelectedNode.Checked;
        string[] lEvents = EventsForType[tvTargetTypes.SelectedNode.Index];

        foreach ( string lEvent in lEvents )
        {
          TreeNode lNode = tvEvents.Nodes.Add( lEvent );
          // This check is set from code, so tvEvents_AfterCheck does not write it back.
          lNode.Checked = mConfiguration.IsEventEnabled( SelectedType, lEvent );
        }
      }
      finally
      {
        tvEvents.EndUpdate();  
      }
    }

    /// <summary>
    /// Enables every event for all 36 types by walking TargetTypes and EventsForType at the same
    /// index.
    /// </summary>
    private void SelectAllEvents()
    {
      for ( int lTypeIndex = 0; lTypeIndex < TargetTypes.Length; lTypeIndex++ )
      {
        string[] lEvents = EventsForType[lTypeIndex];
        foreach ( string lEvent in lEvents )
        {
          mConfiguration.EnableEvent( TargetTypes[lTypeIndex], lEvent );
        }
      }

      //we need to manually update the event list since we're not selecting a new type
      UpdateEventsListFromConfiguration();
    }

    /// <summary>
    /// Enables each event listed for the selected type; this assumes a type node is selected.
    /// </summary>
    private void SelectAllEventsForCurrentType()
    {
      string lTargetType = SelectedType;
      string[] lEvents = EventsForType[tvTargetTypes.SelectedNode.Index];
      
      foreach ( string lEvent in lEvents )
      {
        mConfiguration.EnableEvent( lTargetType, lEvent );
      }

      //we need to manually update the event list since we're not selecting a new type
      UpdateEventsListFromConfiguration();
    }

    /// <summary>
    /// Removes all enabled events for the selected type in one call, then refreshes the tree.
    /// </summary>
    private void DeselectAllEventsForCurrentType()
    {
      mConfiguration.DisableEvents( SelectedType );

      //we need to manually update the event list since we're not selecting a new type
      UpdateEventsListFromConfiguration();
    }

    /// <summary>
    /// Calls DisableEvents once per type name and then refreshes the tree for the selected type.
    /// </summary>
    private void DeselectAllEvents()
    {
      for ( int lTypeIndex = 0; lTypeIndex < TargetTypes.Length; lTypeIndex++)
      {
        mConfiguration.DisableEvents( TargetTypes[lTypeIndex] );
      }
      
      //we need to manually update the event list since we're not selecting a new type
      UpdateEventsListFromConfiguration();
    }

    #endregion

    #region Options Management

    /// <summary>
    /// Applies a user change of the masking check box; when checked it preselects index 2, "Value",
    /// and the "*" character as defaults.
    /// </summary>
    private void cbEnableMasking_CheckedChanged(object sender, EventArgs e)
    {
      if ( mIgnoreCheckStateChange )
      {
        return;
      }

      if ( cbEnableMasking.Checked )
      {
        cmbMaskType.Enabled = true;
        cmbMaskType.SelectedIndex = 2;
        txtMaskChar.Enabled = true;
        txtMaskChar.Text = DEFAULT_MASK_CHAR;
        // The two updates that follow write only when a configuration entry for the type exists,
        // so they run after EnableMasking.
        mConfiguration.EnableMasking( SelectedType );
        UpdateMaskType();
        UpdateMaskCharacter();
      }
      else
      {
        // Index -1 clears the combo's selection; unchecking turns off Masking on the entry but
        // leaves its mask text, value and character flags as they were.
        cmbMaskType.SelectedIndex = -1;
        cmbMaskType.Enabled = false;
        txtMaskChar.Text = "";
        txtMaskChar.Enabled = false;

        EventTargetConfiguration lTargetInfo;
        if ( mConfiguration.TryGetTypeConfiguration( SelectedType, out lTargetInfo ) )
        {
          lTargetInfo.Masking = false;
        }
      }
    }

    /// <summary>
    /// Loads the masking controls for the selected type, starting from a cleared state so a type
    /// without masking shows everything off.
    /// </summary>
    private void UpdateOptionsFromConfiguration()
    {
      grpOptions.Enabled = tvTargetTypes.SelectedNode.Checked;
      grpOverrides.Enabled = tvTargetTypes.SelectedNode.Checked;

      ClearMaskingOptions();

      EventTargetConfiguration lTargetInfo;
      if ( mConfiguration.TryGetTypeConfiguration( SelectedType, out lTargetInfo ) )
      {
        if ( lTargetInfo.Masking )
        {
          // The flag brackets the change so loading does not re-run cbEnableMasking_CheckedChanged
          // and overwrite the stored settings with defaults.
          mIgnoreCheckStateChange = true;
          cbEnableMasking.Checked = true;
          mIgnoreCheckStateChange = false;
          cmbMaskType.Enabled = true;
          txtMaskChar.Enabled = true;
          txtMaskChar.Text = !string.IsNullOrEmpty( lTargetInfo.MaskCharacter ) ? lTargetInfo.MaskCharacter : DEFAULT_MASK_CHAR;
          
          // Maps the two flags to a combo index: both gives 0, text only 1, value only 2, neither
          // -1; for example MaskText true and MaskValue false selects 1, "Text".
          if ( lTargetInfo.MaskText && lTargetInfo.MaskValue )
          {
            cmbMaskType.SelectedIndex = 0;
          }
          else if ( lTargetInfo.MaskText )
          {
            cmbMaskType.SelectedIndex = 1;
          }
          else if ( lTargetInfo.MaskValue )
          {
            cmbMaskType.SelectedIndex = 2;
          }
          else
          {
            cmbMaskType.SelectedIndex = -1;
          }
        }
      }
    }
    
    /// <summary>
    /// Resets the masking controls without touching the configuration, since the flag stops the
    /// check box handler from writing Masking = false.
    /// </summary>
    private void ClearMaskingOptions()
    {
      mIgnoreCheckStateChange = true;
      cbEnableMasking.Checked = false;
      mIgnoreCheckStateChange = false;
      cmbMaskType.SelectedIndex = -1;
      cmbMaskType.Enabled = false;
      txtMaskChar.Text = "";
      txtMaskChar.Enabled = false;
    }

    /// <summary>
    /// The mask character is committed when focus leaves the text box, not on each keystroke.
    /// </summary>
    private void txtMaskChar_Leave(object sender, EventArgs e)
    {
      UpdateMaskCharacter();
    }

    /// <summary>
    /// The mask type is likewise committed only when the combo loses focus.
    /// </summary>
    private void cmbMaskType_Leave(object sender, EventArgs e)
    {
      UpdateMaskType();
    }

    /// <summary>
    /// Copies the text box into the entry for the selected type; no entry means nothing is stored.
    /// </summary>
    private void UpdateMaskCharacter()
    {
      EventTargetConfiguration lTargetInfo;
      if ( mConfiguration.TryGetTypeConfiguration( SelectedType, out lTargetInfo ) )
      {
        lTargetInfo.MaskCharacter = txtMaskChar.Text;
      }
    }

    /// <summary>
    /// Translates the combo index back into the two flags; index -1 or any other value leaves the
    /// flags unchanged.
    /// </summary>
    private void UpdateMaskType()
    {
      EventTargetConfiguration lTargetInfo;
      if ( mConfiguration.TryGetTypeConfiguration( SelectedType, out lTargetInfo ) )
      {
        switch ( cmbMaskType.SelectedIndex )
        {
          case 0: //text and value
            lTargetInfo.MaskText = true;
            lTargetInfo.MaskValue = true;
            break;
          case 1: //text only
            lTargetInfo.MaskText = true;
            lTargetInfo.MaskValue = false;
            break;
          case 2: //value only
            lTargetInfo.MaskText = false;
            lTargetInfo.MaskValue = true;
            break;
        }
      }
    }
    
    #endregion

    /// <summary>
    /// The remove button is enabled only while at least one overriding control is selected.
    /// </summary>
    private void lbOverridingControls_SelectedIndexChanged( object sender, EventArgs e )
    {
      if ( lbOverridingControls.SelectedItems.Count > 0 )
      {
        btnRemoveOverride.Enabled = true;
      }
      else
      {
        btnRemoveOverride.Enabled = false;
      }
    }

    /// <summary>
    /// Walks the selection backwards because removing an item from the list also removes it from
    /// SelectedItems, which would shift later indexes.
    /// </summary>
    private void btnRemoveOverride_Click( object sender, EventArgs e )
    {
      for ( int lIndex = lbOverridingControls.SelectedItems.Count - 1; lIndex >= 0; lIndex-- )
      {
        Object lItem = lbOverridingControls.SelectedItems[lIndex];
        IControl lControl = lItem as IControl;

        if ( lControl != null )
        {
          // Setting both options to Ignore changes the control object itself, so it no longer
          // qualifies in AddOverridingControls.
          lControl.MaskEventText = MaskEventOption.Ignore;
          lControl.MaskEventValue = MaskEventOption.Ignore;

          lbOverridingControls.Items.Remove( lControl );
        }
      }

      lbOverridingControls.ClearSelected();
      btnRemoveOverride.Enabled = false;
    }

    #endregion

    #region Windows Forms Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Builds and lays out the controls and wires every handler; the combo's item order "Text and
    /// Value", "Text", "Value" is what indexes 0, 1 and 2 mean in UpdateMaskType and
    /// UpdateOptionsFromConfiguration.
    /// </summary>
    private void InitializeComponent()
    {
            components = new System.ComponentModel.Container();
            btnCancel = new Button();
            btnOK = new Button();
            gbxTargets = new GroupBox();
            tvTargetTypes = new TreeView();
            mnuTypes = new ContextMenuStrip( components );
            miEnableAllEventsForType = new ToolStripMenuItem();
            miDisableAllEventsForType = new ToolStripMenuItem();
            miEnableAllEventsForAllTypes = new ToolStripMenuItem();
            miDisableAllEventsForAllTypes = new ToolStripMenuItem();
            gbxEvents = new GroupBox();
            tvEvents = new TreeView();
            mnuEvents = new ContextMenuStrip( components );
            miSelectAllEvents = new ToolStripMenuItem();
            miDeselectAllEvents = new ToolStripMenuItem();
            grpOptions = new GroupBox();
            txtMaskChar = new TextBox();
            label1 = new Label();
            cmbMaskType = new ComboBox();
            lblMaskType = new Label();
            cbEnableMasking = new CheckBox();
            grpOverrides = new GroupBox();
            btnRemoveOverride = new Button();
            lbOverridingControls = new ListBox();
            gbxTargets.SuspendLayout();
            mnuTypes.SuspendLayout();
            gbxEvents.SuspendLayout();
            mnuEvents.SuspendLayout();
            grpOptions.SuspendLayout();
            grpOverrides.SuspendLayout();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatStyle = FlatStyle.System;
            btnCancel.Location = new Point( 441, 734 );
            btnCancel.Margin = new Padding( 4 );
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size( 107, 28 );
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Cancel";
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.FlatStyle = FlatStyle.System;
            btnOK.Location = new Point( 327, 734 );
            btnOK.Margin = new Padding( 4 );
            btnOK.Name = "btnOK";
            btnOK.Size = new Size( 107, 28 );
            btnOK.TabIndex = 6;
            btnOK.Text = "OK";
            // 
            // gbxTargets
            // 
            gbxTargets.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            gbxTargets.Controls.Add( tvTargetTypes );
            gbxTargets.Location = new Point( 12, 15 );
            gbxTargets.Margin = new Padding( 4 );
            gbxTargets.Name = "gbxTargets";
            gbxTargets.Padding = new Padding( 4 );
            gbxTargets.Size = new Size( 267, 710 );
            gbxTargets.TabIndex = 11;
            gbxTargets.TabStop = false;
            gbxTargets.Text = "Target Types";
            // 
            // tvTargetTypes
            // 
            tvTargetTypes.CheckBoxes = true;
            tvTargetTypes.ContextMenuStrip = mnuTypes;
            tvTargetTypes.Dock = DockStyle.Fill;
            tvTargetTypes.FullRowSelect = true;
            tvTargetTypes.HideSelection = false;
            tvTargetTypes.Location = new Point( 4, 19 );
            tvTargetTypes.Margin = new Padding( 4 );
            tvTargetTypes.Name = "tvTargetTypes";
            tvTargetTypes.ShowLines = false;
            tvTargetTypes.ShowPlusMinus = false;
            tvTargetTypes.ShowRootLines = false;
            tvTargetTypes.Size = new Size( 259, 687 );
            tvTargetTypes.TabIndex = 13;
            tvTargetTypes.AfterCheck += this.tvTargetTypes_AfterCheck;
            tvTargetTypes.AfterSelect += this.tvTargetTypes_AfterSelect;
            tvTargetTypes.NodeMouseClick += this.tvTargetTypes_NodeMouseClick;
            tvTargetTypes.NodeMouseDoubleClick += this.tvTargetTypes_NodeMouseDoubleClick;
            // 
            // mnuTypes
            // 
            mnuTypes.Items.AddRange( new ToolStripItem[] {
            miEnableAllEventsForType,
            miDisableAllEventsForType,
            miEnableAllEventsForAllTypes,
            miDisableAllEventsForAllTypes} );
            mnuTypes.Name = "mnuTypes";
            mnuTypes.RenderMode = ToolStripRenderMode.System;
            mnuTypes.ShowImageMargin = false;
            mnuTypes.Size = new Size( 261, 122 );
            // 
            // miEnableAllEventsForType
            // 
            miEnableAllEventsForType.Name = "miEnableAllEventsForType";
            miEnableAllEventsForType.ShowShortcutKeys = false;
            miEnableAllEventsForType.Size = new Size( 260, 24 );
            miEnableAllEventsForType.Text = "Enable All Events For Type";
            miEnableAllEventsForType.Click += this.miEnableAllEventsForType_Click;
            // 
            // miDisableAllEventsForType
            // 
            miDisableAllEventsForType.Name = "miDisableAllEventsForType";
            miDisableAllEventsForType.ShowShortcutKeys = false;
            miDisableAllEventsForType.Size = new Size( 260, 24 );
            miDisableAllEventsForType.Text = "Disable All Events For Type";
            miDisableAllEventsForType.Click += this.miDisableAllEventsForType_Click;
            // 
            // miEnableAllEventsForAllTypes
            // 
            miEnableAllEventsForAllTypes.Name = "miEnableAllEventsForAllTypes";
            miEnableAllEventsForAllTypes.Size = new Size( 260, 24 );
            miEnableAllEventsForAllTypes.Text = "Enable All Events For All Types";
            miEnableAllEventsForAllTypes.Click += this.miEnableAllEventsForAllTypes_Click;
            // 
            // miDisableAllEventsForAllTypes
            // 
            miDisableAllEventsForAllTypes.Name = "miDisableAllEventsForAllTypes";
            miDisableAllEventsForAllTypes.Size = new Size( 260, 24 );
            miDisableAllEventsForAllTypes.Text = "Disable All Events For All Types";
            miDisableAllEventsForAllTypes.Click += this.miDisableAllEventsForAllTypes_Click;
            // 
            // gbxEvents
            // 
            gbxEvents.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            gbxEvents.Controls.Add( tvEvents );
            gbxEvents.Location = new Point( 287, 15 );
            gbxEvents.Margin = new Padding( 4 );
            gbxEvents.Name = "gbxEvents";
            gbxEvents.Padding = new Padding( 4 );
            gbxEvents.Size = new Size( 267, 338 );
            gbxEvents.TabIndex = 12;
            gbxEvents.TabStop = false;
            gbxEvents.Text = "Events";
            // 
            // tvEvents
            // 
            tvEvents.CheckBoxes = true;
            tvEvents.ContextMenuStrip = mnuEvents;
            tvEvents.FullRowSelect = true;
            tvEvents.Location = new Point( 4, 20 );
            tvEvents.Margin = new Padding( 4 );
            tvEvents.Name = "tvEvents";
            tvEvents.ShowLines = false;
            tvEvents.ShowPlusMinus = false;
            tvEvents.ShowRootLines = false;
            tvEvents.Size = new Size( 257, 314 );
            tvEvents.TabIndex = 14;
            tvEvents.AfterCheck += this.tvEvents_AfterCheck;
            tvEvents.NodeMouseClick += this.tvEvents_NodeMouseClick;
            tvEvents.NodeMouseDoubleClick += this.tvEvents_NodeMouseDoubleClick;
            tvEvents.EnabledChanged += this.tvEvents_EnabledChanged;
            // 
            // mnuEvents
            // 
            mnuEvents.Items.AddRange( new ToolStripItem[] {
            miSelectAllEvents,
            miDeselectAllEvents} );
            mnuEvents.Name = "mnuEvents";
            mnuEvents.RenderMode = ToolStripRenderMode.System;
            mnuEvents.ShowImageMargin = false;
            mnuEvents.Size = new Size( 124, 52 );
            // 
            // miSelectAllEvents
            // 
            miSelectAllEvents.Name = "miSelectAllEvents";
            miSelectAllEvents.ShowShortcutKeys = false;
            miSelectAllEvents.Size = new Size( 123, 24 );
            miSelectAllEvents.Text = "&Select All";
            miSelectAllEvents.Click += this.miSelectAllEvents_Click;
            // 
            // miDeselectAllEvents
            // 
            miDeselectAllEvents.Name = "miDeselectAllEvents";
            miDeselectAllEvents.ShowShortcutKeys = false;
            miDeselectAllEvents.Size = new Size( 123, 24 );
            miDeselectAllEvents.Text = "&Deselect All";
            miDeselectAllEvents.Click += this.miDeselectAllEvents_Click;
            // 
            // grpOptions
            // 
            grpOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpOptions.Controls.Add( txtMaskChar );
            grpOptions.Controls.Add( label1 );
            grpOptions.Controls.Add( cmbMaskType );
            grpOptions.Controls.Add( lblMaskType );
            grpOptions.Controls.Add( cbEnableMasking );
            grpOptions.Enabled = false;
            grpOptions.Location = new Point( 287, 361 );
            grpOptions.Margin = new Padding( 4 );
            grpOptions.Name = "grpOptions";
            grpOptions.Padding = new Padding( 4 );
            grpOptions.Size = new Size( 267, 122 );
            grpOptions.TabIndex = 13;
            grpOptions.TabStop = false;
            grpOptions.Text = "Default Masking Options";
            // 
            // txtMaskChar
            // 
            txtMaskChar.Enabled = false;
            txtMaskChar.Location = new Point( 137, 85 );
            txtMaskChar.Margin = new Padding( 4 );
            txtMaskChar.MaxLength = 8;
            txtMaskChar.Name = "txtMaskChar";
            txtMaskChar.Size = new Size( 120, 22 );
            txtMaskChar.TabIndex = 4;
            txtMaskChar.Leave += this.txtMaskChar_Leave;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point( 9, 89 );
            label1.Margin = new Padding( 4, 0, 4, 0 );
            label1.Name = "label1";
            label1.Size = new Size( 118, 17 );
            label1.TabIndex = 3;
            label1.Text = "Mask Characters:";
            // 
            // cmbMaskType
            // 
            cmbMaskType.Enabled = false;
            cmbMaskType.FormattingEnabled = true;
            cmbMaskType.Items.AddRange( new object[] {
            "Text and Value",
            "Text",
            "Value",} );
            cmbMaskType.Location = new Point( 97, 50 );
            cmbMaskType.Margin = new Padding( 4 );
            cmbMaskType.Name = "cmbMaskType";
            cmbMaskType.Size = new Size( 160, 24 );
            cmbMaskType.TabIndex = 2;
            cmbMaskType.Leave += this.cmbMaskType_Leave;
            // 
            // lblMaskType
            // 
            lblMaskType.AutoSize = true;
            lblMaskType.Location = new Point( 9, 54 );
            lblMaskType.Margin = new Padding( 4, 0, 4, 0 );
            lblMaskType.Name = "lblMaskType";
            lblMaskType.Size = new Size( 81, 17 );
            lblMaskType.TabIndex = 1;
            lblMaskType.Text = "Mask Type:";
            // 
            // cbEnableMasking
            // 
            cbEnableMasking.AutoSize = true;
            cbEnableMasking.Location = new Point( 9, 25 );
            cbEnableMasking.Margin = new Padding( 4 );
            cbEnableMasking.Name = "cbEnableMasking";
            cbEnableMasking.Size = new Size( 130, 21 );
            cbEnableMasking.TabIndex = 0;
            cbEnableMasking.Text = "Enable Masking";
            cbEnableMasking.UseVisualStyleBackColor = true;
            cbEnableMasking.CheckedChanged += this.cbEnableMasking_CheckedChanged;
            // 
            // grpOverrides
            // 
            grpOverrides.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grpOverrides.Controls.Add( btnRemoveOverride );
            grpOverrides.Controls.Add( lbOverridingControls );
            grpOverrides.Location = new Point( 284, 491 );
            grpOverrides.Margin = new Padding( 4 );
            grpOverrides.Name = "grpOverrides";
            grpOverrides.Padding = new Padding( 4 );
            grpOverrides.Size = new Size( 269, 234 );
            grpOverrides.TabIndex = 14;
            grpOverrides.TabStop = false;
            grpOverrides.Text = "Controls Overriding Default Masking";
            // 
            // btnRemoveOverride
            // 
            btnRemoveOverride.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnRemoveOverride.Enabled = false;
            btnRemoveOverride.Location = new Point( 131, 197 );
            btnRemoveOverride.Margin = new Padding( 4 );
            btnRemoveOverride.Name = "btnRemoveOverride";
            btnRemoveOverride.Size = new Size( 131, 28 );
            btnRemoveOverride.TabIndex = 1;
            btnRemoveOverride.Text = "Remove Override";
            btnRemoveOverride.UseVisualStyleBackColor = true;
            btnRemoveOverride.Click += this.btnRemoveOverride_Click;
            // 
            // lbOverridingControls
            // 
            lbOverridingControls.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lbOverridingControls.FormattingEnabled = true;
            lbOverridingControls.ItemHeight = 16;
            lbOverridingControls.Location = new Point( 4, 25 );
            lbOverridingControls.Margin = new Padding( 4 );
            lbOverridingControls.Name = "lbOverridingControls";
            lbOverridingControls.SelectionMode = SelectionMode.MultiExtended;
            lbOverridingControls.Size = new Size( 260, 164 );
            lbOverridingControls.TabIndex = 0;
            lbOverridingControls.SelectedIndexChanged += this.lbOverridingControls_SelectedIndexChanged;
            // 
            // AdapterEventsConfigurationEditorForm
            // 
            AutoScaleDimensions = new SizeF( 8F, 16F );
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size( 549, 774 );
            Controls.Add( grpOverrides );
            Controls.Add( grpOptions );
            Controls.Add( gbxEvents );
            Controls.Add( gbxTargets );
            Controls.Add( btnCancel );
            Controls.Add( btnOK );
            Margin = new Padding( 4 );
            MaximizeBox = false;
            MaximumSize = new Size( 567, 12297 );
            MinimizeBox = false;
            MinimumSize = new Size( 567, 236 );
            Name = "AdapterEventsConfigurationEditorForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Configure Monitored Events";
            gbxTargets.ResumeLayout( false );
            mnuTypes.ResumeLayout( false );
            gbxEvents.ResumeLayout( false );
            mnuEvents.ResumeLayout( false );
            grpOptions.ResumeLayout( false );
            grpOptions.PerformLayout();
            grpOverrides.ResumeLayout( false );
            ResumeLayout( false );

    }

    /// <summary>
    /// Container that owns the two context menus and is disposed in Dispose.
    /// </summary>
    private IContainer components;
    private Button btnCancel;
    private Button btnOK;
    private GroupBox gbxTargets;
    private GroupBox gbxEvents;
    private TreeView tvTargetTypes;
    private TreeView tvEvents;
    private System.Windows.Forms.ContextMenuStrip mnuEvents;
    private System.Windows.Forms.ToolStripMenuItem miSelectAllEvents;
    private System.Windows.Forms.ToolStripMenuItem miDeselectAllEvents;
    private System.Windows.Forms.ContextMenuStrip mnuTypes;
    private System.Windows.Forms.ToolStripMenuItem miEnableAllEventsForType;
    private System.Windows.Forms.ToolStripMenuItem miDisableAllEventsForType;
    private GroupBox grpOptions;
    private ComboBox cmbMaskType;
    private Label lblMaskType;
    private CheckBox cbEnableMasking;
    private TextBox txtMaskChar;
    private Label label1;
    private GroupBox grpOverrides;
    private Button btnRemoveOverride;
    private ListBox lbOverridingControls;
    private ToolStripMenuItem miEnableAllEventsForAllTypes;
    private ToolStripMenuItem miDisableAllEventsForAllTypes;

    #endregion

    /// <summary>
    /// Full type names used as configuration keys; the 36 entries line up by index with TypeNames
    /// and EventsForType and with the type node order.
    /// </summary>
    private static readonly string[] TargetTypes = new String[]{
            "RaltaRix.Adapters.IAdapter",
            "RaltaRix.Adapters.Targets.IControlTarget",
            "RaltaRix.Adapters.Targets.IButtonTarget",
            "RaltaRix.Adapters.Targets.ICheckBoxTarget",
            "RaltaRix.Adapters.Targets.IComboBoxTarget",
            "RaltaRix.Adapters.Targets.IDataGridTarget",
            "RaltaRix.Adapters.Targets.IDateTimePickerTarget",
            "RaltaRix.Adapters.Targets.IDialogTarget",
            "RaltaRix.Adapters.Targets.IFormTarget",
            "RaltaRix.Adapters.Targets.IGridTarget",
            "RaltaRix.Adapters.Targets.IImageTarget",
            "RaltaRix.Adapters.Targets.ILabelTarget",
            "RaltaRix.Adapters.Targets.ILinkTarget",
            "RaltaRix.Adapters.Targets.IListBoxTarget",
            "RaltaRix.Adapters.Targets.IListViewTarget",
            "RaltaRix.Adapters.Targets.IMdiChildTarget",
            "RaltaRix.Adapters.Targets.IMdiClientTarget",
            "RaltaRix.Adapters.Targets.IMonthCalendarTarget",
            "RaltaRix.Adapters.Targets.IPanelTarget",
            "RaltaRix.Adapters.Targets.IProgressBarTarget",
            "RaltaRix.Adapters.Targets.IRadioButtonTarget",
            "RaltaRix.Adapters.Targets.IStatusBarTarget",
            "RaltaRix.Adapters.Targets.ITabStripTarget",
            "RaltaRix.Adapters.Targets.ITextBoxBaseTarget",
            "RaltaRix.Adapters.Targets.IToolBarTarget",
            "RaltaRix.Adapters.Targets.IToolBarButtonTarget",
            "RaltaRix.Adapters.Targets.ITrackBarTarget",
            "RaltaRix.Adapters.Targets.ITreeViewTarget",
            "RaltaRix.Adapters.Targets.IUpDownTarget",
            "RaltaRix.Adapters.Web.IHtmlBrowserTarget",
            "RaltaRix.Adapters.Web.IHtmlFrameTarget",
            "RaltaRix.Adapters.Web.IHtmlFormTarget",
            "RaltaRix.Adapters.Web.IHtmlWindowTarget",
            "RaltaRix.Adapters.Web.IHtmlDocumentTarget",
            "RaltaRix.Adapters.Windows.IWindowsProcess",
            "RaltaRix.Adapters.Windows.Targets.AccessibilityTarget"
    };
    /// <summary>
    /// Display labels for the type nodes, one per TargetTypes entry in the same order, for example
    /// index 1 "All Controls" for IControlTarget.
    /// </summary>
    private static readonly string[] TypeNames = new String[]{
      "Adapter",
      "All Controls",
      "Button",
      "Check Box",
      "Combo Box",
      "Data Grid",
      "Date Time Picker",
      "Dialog",
      "Form",
      "Grid",
      "Image",
      "Label",
      "Link",
      "List Box",
      "List View",
      "MDI Child",
      "MDI Client",
      "Month Calendar",
      "Panel",
      "Progress Bar",
      "Radio Button",
      "Status Bar",
      "Tab Strip",
      "Text Box",
      "Tool Bar",
      "Tool Bar Button",
      "Track Bar",
      "Tree View",
      "Up Down",
      "HTML Browser",
      "HTML Frame",
      "HTML Form",
      "HTML Window",
      "HTML Document",
      "Windows Process",
      "Accessibility"
    };
    /// <summary>
    /// Events offered for each type, indexed like TargetTypes; the first row offers only LostFocus
    /// for the adapter, and most control types share a common set plus their own extras, such as
    /// "Cut", "Copy" and "Paste" for Text Box.
    /// </summary>
    private static readonly String[][] EventsForType = new String[][]{
      new String[]{"LostFocus"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "CheckedChanged", "CheckStateChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "SelectedIndexChanged", "Updated"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "CellValueChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "ValueChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "Activated", "Deactivated", "Closing", "FormLostFocus", "GotForeground", "LostForeground"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "Activated", "Deactivated", "Closing", "FormLostFocus", "GotForeground", "LostForeground"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "GridCellClicked", "GridCellDoubleClicked", "GridCellSelected"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "SelectedIndexChanged", "Updated"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "ItemsActivated", "ItemClicked", "ItemDoubleClicked", "ItemSelected"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "Activated", "Deactivated", "Closing", "FormLostFocus", "GotForeground", "LostForeground"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "DateChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "ValueChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "CheckedChanged", "CheckStateChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "PanelTextChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "SelectedIndexChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified", "Cut", "Copy", "Paste"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "EnabledChanged"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "ValueChanged", "SliderReleased", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "NodeClicked", "NodeDoubleClicked", "NodeSelected", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "DocumentCompleted", "Navigated", "Navigating", "NavigationError", "NewWindow"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "DocumentCompleted", "Navigated", "Navigating", "NavigationError", "NewWindow"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "FormSubmitted", "FormReset"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "DocumentChanged", "PageLostFocus"},
      new String[]{"Created", "Destroyed", "Idle"},
      new String[]{"Created", "Destroyed", "Reparented", "Attached", "Detached", "Click", "DoubleClick", "EnabledChanged", "GotFocus", "LostFocus", "TextChanged", "RightClick", "Hidden", "Shown", "UserModified"}
    };
  }
}

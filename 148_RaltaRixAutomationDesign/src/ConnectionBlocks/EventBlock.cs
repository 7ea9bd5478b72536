/*
 * Represents a standard event as a designer block and lets the user either turn it into a
 * wait-for-event block or attach extra event sources to it. Initialize subscribes to the host's
 * EventSourcesChanged and Dispose unsubscribes, so Initialize must run before the block is used.
 * When that event fires for this block's instance, the fittings are rebuilt and Layout relabels
 * the block "Multiple Sources", with a tooltip listing every source. GetBestWidth widens the block
 * by a fixed buffer in the same multi-source case. ToggleEventBlock swaps the block in the
 * document for a block of the paired host type and keeps its position and collapsed state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Xml.Serialization;

using Northwoods.Go;

using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System.Linq;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
  ///<summary>Connection block for standard events.</summary>
  public class EventBlock : ConnectionBlock, IEventBlock, IObjectPosition
  {
    #region Ctors

    /// <summary>Ctor.</summary>
    public EventBlock() { }

    #endregion Ctors

    #region Properties

    /// <summary>
    /// Always reports execution as connected, whatever links exist.
    /// </summary>
    public override bool ExecutionConnected
    {
      get
      {
        return true;
      }
    }

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Builds on the base menu, or on a new one when the base returns null, and adds event items
    /// only when the view allows resizing objects.
    /// </summary>
    public override GoContextMenuStrip GetMenu( AutomationDesignerControl view )
    {
      if ( view == null )
        throw new ArgumentNullException( "view" );

      GoContextMenuStrip contextMenu = base.GetMenu( view ) ??
        new GoContextMenuStrip( view );

      if ( !view.CanResizeObjects() )
        return contextMenu;

      // The wait toggle is offered only for a ConnectableEvent that has no extra sources and
      // resolves a base instance; once a second source is added, the item no longer appears.
      var connectableEvent = ConnectableHost as ConnectableEvent;
      if ( connectableEvent != null &&
        !connectableEvent.OtherEventSourceIds.Any() &&
        ConnectableHost.GetBaseInstance( ConnectableHost, null ) != null )
      {
        var toggleMenu = new System.Windows.Forms.ToolStripMenuItem( "Wait for this event" );
        toggleMenu.Click += new EventHandler( WaitForEvent_Click );
        contextMenu.Add( toggleMenu );
      }

      // Managing sources needs only a resolvable base instance, so this item does not depend on
      // the host being a ConnectableEvent.
      if ( ConnectableHost.GetBaseInstance( ConnectableHost, null ) != null )
      {
        var eventSourceMenu = new System.Windows.Forms.ToolStripMenuItem( "Manage event sources" );
        eventSourceMenu.Click += new EventHandler( ManageEventSources_Click );
        contextMenu.Add( eventSourceMenu );
      }

      return contextMenu;
    }

    /// <summary>
    /// The host is read after base.Initialize so that ConnectableHost is already set; this
    /// subscription pairs with the removal in Dispose.
    /// </summary>
    public override void Initialize( IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate )
    {
      base.Initialize( connectableHost, serviceProvider, initialCreate );

      var connectableEvent = ConnectableHost as ConnectableEvent;
      if ( connectableEvent != null )
      {
        connectableEvent.EventSourcesChanged += new EventHandler<ComponentIdDictionaryEventArgs>(
          ConnectableEvent_EventSourcesChanged );
      }
    }

    public override void Dispose()
    {
      var connectableEvent = ConnectableHost as ConnectableEvent;
      if ( connectableEvent != null )
      {
        // Removing through a new delegate instance works because delegate equality compares the
        // target and the method.
        connectableEvent.EventSourcesChanged -= new EventHandler<ComponentIdDictionaryEventArgs>(
          ConnectableEvent_EventSourcesChanged );
      }

      base.Dispose();
    }

    /// <summary>
    /// With extra sources the label text is always replaced; without the component index service
    /// the label keeps that text but gets no tooltip.
    /// </summary>
    public override void Layout( float width )
    {
      base.Layout( width );

      var connectableEvent = ConnectableHost as ConnectableEvent;
      if ( connectableEvent != null && connectableEvent.OtherEventSourceIds.Count > 0 )
      {
        mLabel.SetText( "Multiple Sources", false );
        var componentIndexService = Site?.GetService<IComponentIndexService>( true );
        if ( componentIndexService == null )
          return;

        var toolTipStr = new StringBuilder();
        // The block's own instance comes first, then the extra sources, giving one tooltip line
        // per id that resolves; ids that resolve to null are skipped.
        var allIds = new List<string> { connectableEvent.InstanceUniqueId.ToString() };
        allIds.AddRange( connectableEvent.OtherEventSourceIds );
        foreach ( string componentId in allIds )
        {
          IComponent instance = componentIndexService.GetInstance( new ComponentIdentity( componentId ) );
          if ( instance != null )
          {
            var typeInfo = instance as ComponentTypeInfo;
            // Type-info components show their FullName; any other instance uses the FullName
            // extended property, with an empty string as the fallback.
            toolTipStr.AppendLine( typeInfo != null ? typeInfo.FullName :
              ( string )ExtendedProperty.GetValue( instance, ExtendedProperty.FullName, string.Empty ) );
          }
        }

        mLabel.ToolTip = toolTipStr.ToString();
      }
    }

    public override float GetBestWidth()
    {
      // Adds MULTIPLE_SOURCES_BUFFER so the longer label fits; for example, a base width of 120
      // becomes 210.
      float width = base.GetBestWidth();
      var connectableEvent = ConnectableHost as ConnectableEvent;
      if ( connectableEvent != null && connectableEvent.OtherEventSourceIds.Count > 0 )
        width += MULTIPLE_SOURCES_BUFFER;

      return width;
    }

    #endregion Public Methods

    #region Private Methods

    void WaitForEvent_Click( object sender, EventArgs e )
    {
      ToggleEventBlock( this );
    }

    /// <summary>
    /// Opens the source editor with the current extra ids. Only when the returned list differs does
    /// it write the list back, report a change on the root component so the designer records it,
    /// and expand the block if any sources remain.
    /// </summary>
    void ManageEventSources_Click( object sender, EventArgs e )
    {
      IAutomationUIBridge bridge = Site.GetService<IAutomationUIBridge>( true );
      IDesignerHost designerHost = Site.GetService<IDesignerHost>( true );
      var memberPrototype = new MemberPrototype( ConnectableHost.MemberInfo );
      var connectableEvent = ConnectableHost as ConnectableEvent;
      List<string> newSourceIds = bridge.ManageEventSources( designerHost.RootComponent as IDesignComponent,
        memberPrototype, ConnectableHost.InstanceUniqueId, connectableEvent.OtherEventSourceIds );
      bool hasChanged = !AreListsEqual( connectableEvent.OtherEventSourceIds, newSourceIds );
      if ( hasChanged )
      {
        connectableEvent.OtherEventSourceIds = newSourceIds;
        var compChangeService = Site.GetService<IComponentChangeService>( true );
        compChangeService.OnComponentChanged( designerHost.RootComponent, null, null, null );
        if ( connectableEvent.OtherEventSourceIds.Any() )
          Expand();
      }
    }

    /// <summary>
    /// The event is raised for any instance, so only a change for this block's instance id triggers
    /// a rebuild. Fittings are rebuilt before Layout measures them.
    /// </summary>
    void ConnectableEvent_EventSourcesChanged( object sender, ComponentIdDictionaryEventArgs e )
    {
      if ( e.ComponentId == InstanceUniqueId )
      {
        BuildFittings();
        Layout();
      }
    }

    #endregion Private Methods

    #region IEventBlock Members

    public IWaitForEventBlock MakeWaitForEvent()
    {
      return ToggleEventBlock( this );
    }

    /// <summary>
    /// Creates the paired host component through the designer host and primes it with the same
    /// instance id, members and type. It then builds and initializes a matching block, and adds and
    /// selects that block before removing the old one.
    /// </summary>
    internal static IWaitForEventBlock ToggleEventBlock( ConnectionBlocks.CustomConnectionBlock block )
    {
      IDesignerHost designerHost =
        block.ConnectableHost.Site.GetService( typeof( System.ComponentModel.Design.IDesignerHost ) )
        as System.ComponentModel.Design.IDesignerHost;

      if ( designerHost == null )
        throw new RaltaRix.ServiceNotAvailableException( typeof( System.ComponentModel.Design.IDesignerHost ) );

      var newConnHost = ( ConnectableHost )designerHost.CreateComponent( GetTypeToToggleTo( block.ConnectableHost ) );
      newConnHost.PrimeInstanceInfo( block.ConnectableHost.InstanceUniqueId, block.ConnectableHost.MemberInfos,
        block.ConnectableHost.InstanceType, string.Empty );
      var designer = ( Automator )designerHost.RootComponent;
      var view = ( AutomationDesignerControl )designer.Site?.GetService<IAutomationView>( true );
      var doc = ( AutomationDocument )designer.AutomationDocument;

      var newBlock = CreateBlock( newConnHost );
      newBlock.Initialize( newConnHost, designerHost, true );
      //copy over block view info 
      newBlock.Position = block.Position;
      // A fresh part id keeps the new block distinct from the one it replaces.
      newBlock.PartID = doc.GetNextPartID();
      if ( block.Collapsed )
        newBlock.Collapse();
      doc.AddObject( newBlock );
      view.Selection.Clear();
      view.Selection.Add( newBlock );
      doc.Remove( block );

      return ( IWaitForEventBlock )newBlock;
    }

    /// <summary>
    /// Maps each host type to its counterpart in both directions. The checks run in order, so a
    /// host matching several tests takes the first match; any other type throws.
    /// </summary>
    private static Type GetTypeToToggleTo( IConnectableHost connectableHost )
    {
      if ( connectableHost is WaitForEvent )
        return typeof( ConnectableEvent );

      if ( connectableHost is WaitForNonStandardEvent )
        return typeof( NonStandardEvent );

      if ( connectableHost is NonStandardEvent )
        return typeof( WaitForNonStandardEvent );

      if ( connectableHost is ConnectableEvent )
        return typeof( WaitForEvent );

      throw new ApplicationException( "Unexpected ConnectableHost Type: " +
        connectableHost.GetType().FullName );
    }

    private static CustomConnectionBlock CreateBlock( IConnectableHost connectableHost )
    {
      // Wait hosts get a WaitForEventBlock; every other host, including NonStandardEvent, gets an
      // EventBlock.
      if ( connectableHost is WaitForEvent || connectableHost is WaitForNonStandardEvent )
        return new WaitForEventBlock();

      return new EventBlock();
    }

    #endregion IEventBlock Members

    /// <summary>
    /// Ignores order: it needs equal counts and every item of list1 present in list2. For example,
    /// [a,b] and [b,a] are equal, while [a,b] and [a,c] are not.
    /// </summary>
    private bool AreListsEqual( List<string> list1, List<string> list2 )
    {
      if ( list1.Count != list2.Count )
        return false;

      foreach ( string item in list1 )
      {
        if ( !list2.Contains( item ) )
          return false;
      }

      return true;
    }

    #region IObjectPosition implementation

    /// <summary>
    /// The explicit IObjectPosition members forward straight to the base bounds.
    /// </summary>
    float IObjectPosition.Left
    {
      get { return base.Left; }
      set { base.Left = value; }
    }

    float IObjectPosition.Top
    {
      get { return base.Top; }
      set { base.Top = value; }
    }

    float IObjectPosition.Right
    {
      get { return base.Right; }
      set { base.Right = value; }
    }

    float IObjectPosition.Bottom
    {
      get { return base.Bottom; }
      set { base.Bottom = value; }
    }

    float IObjectPosition.Width
    {
      get { return base.Width; }
      set { base.Width = value; }
    }

    float IObjectPosition.Height
    {
      get { return base.Height; }
      set { base.Height = value; }
    }

    #endregion IObjectPosition implementation

    /// <summary>
    /// Extra width, in GetBestWidth units, added only while the block shows multiple sources.
    /// </summary>
    private const int MULTIPLE_SOURCES_BUFFER = 90;
  }
}

/*
 * Represents a designer exit point tied to an entry point. Its parameters mirror the entry point's
 * output parameters plus a fixed "Result" parameter that carries the entry point's return type.
 * InitializeBlock subscribes to the entry point's MethodSignatureChanged and to the member change
 * service's MemberRenamed; Dispose and OnRemove drop the latter. Parameter type changes run inside
 * a designer transaction that raises changing events for every related entry or exit block, host
 * and link before the change, and changed events after it, so ports refresh. Removing the last
 * exit point strips the entry point's parameters and resets its return type to void.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using Northwoods.Go;

using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
  /// <summary>
  /// ExitPoint Connection Block
  /// </summary>
  public class ExitPointBlock : RaltaRix.Automation.Design.ConnectionBlocks.BaseEntryPointBlock,
    RaltaRix.Automation.Design.IQueryBlockRemove, IObjectPosition, IExitPointBlock
  {
    #region fields

    /// <summary>
    /// The title starts as "ExitPoint" until InitializeBlock or Deserialize replaces it.
    /// </summary>
    public ExitPointBlock()
    {
      Title.Text = "ExitPoint";
    }

    /// <summary>
    /// Cached Result parameter that GetParameters reuses so rebuilt fittings keep the same info. It
    /// is replaced only when the entry point's return type no longer matches.
    /// </summary>
    private RaltaRix.DynamicMembers.DynamicParameterInfo mResultParamInfo;
    /// <summary>
    /// Set by OnRemove so that signature changes raised during removal are ignored.
    /// </summary>
    private bool mRemoving;
    /// <summary>
    /// Only round-tripped through Serialize and Deserialize.
    /// </summary>
    private string mEventName;
    private RaltaRix.DynamicMembers.IMemberChangeService mMemberChangeService;
    protected const string RESULT_NAME = "Result";

    #endregion fields

    #region IDisposable Overrides

    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
      // Mirrors the subscription in InitializeBlock; OnRemove may already have cleared the
      // service, hence the null check.
      if ( mMemberChangeService != null )
      {
        mMemberChangeService.MemberRenamed -= new EventHandler<RaltaRix.DynamicMembers.MemberRenameEventArgs>( mMemberChangeService_MemberRenamed );
        mMemberChangeService = null;
      }

      mResultParamInfo = null;

      base.Dispose();
    }

    #endregion IDisposable Overrides

    #region properties

    /// <summary>
    /// Gets the entry point name.
    /// </summary>
    /// <value>The entry point name.</value>
    [RefreshProperties( RefreshProperties.All )]
    [Category( "General" )]
    [Description( "The name of the connected Entry Point" )]
    public string EntryPointName
    {
      get
      {
        // Reads through EntryPoint, so the entry point must be set.
        return EntryPoint.AliasName;
      }
    }

    /// <summary>
    /// Gets or sets the exit point name.
    /// </summary>
    /// <value>The exit point name.</value>
    [Category( "General" )]
    [Description( "The Exit Point name" )]
    [DisplayName( "Name" )]
    public string ExitPointName
    {
      get
      {
        return ExitPoint.DisplayName;
      }
      set
      {
        // The host name, title and layout are updated first. The host change is then reported with
        // the old and new display names, so undo and the property grid see it.
        string oldValue = ExitPoint.DisplayName;
        ExitPoint.DisplayName = value;
        Title.Text = value;
        Layout();

        var changeService = ConnectableHost.Site.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
        if ( changeService == null )
          throw new ServiceNotAvailableException( typeof( IComponentChangeService ) );

        PropertyDescriptor nameProperty = TypeDescriptor.GetProperties( ExitPoint )[ "DisplayName" ];
        changeService.OnComponentChanged( ExitPoint, nameProperty, oldValue, ExitPoint.DisplayName );
      }
    }

    /// <summary>
    /// Gets the exit point.
    /// </summary>
    /// <value>The exit point.</value>
    public ExitPoint ExitPoint
    {
      get
      {
        // Null when the host is not an ExitPoint; InitializeBlock treats that as a dangling exit
        // point.
        return ConnectableHost as ExitPoint;
      }
    }

    /// <summary>
    /// Gets a value indicating whether [use input params].
    /// </summary>
    /// <value><c>true</c> if [use input params]; otherwise, <c>false</c>.</value>
    public override bool UseInputParams
    {
      get
      {
        // Exit points take no input parameters of their own.
        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ConnectionBlock"/> requires execution.
    /// </summary>
    /// <value><c>true</c> if execution is required; otherwise, <c>false</c>.</value>
    public override bool RequiresExecution
    {
      get
      {
        // Exit points never require an incoming execution link.
        return false;
      }
    }

    /// <summary>
    /// Parent blocks that allows the exit points to prompt the user to delete the related parameters
    /// on the parents as well.
    /// </summary>
    protected override IEnumerable<IConnectionBlock> RelatedParentBlocks
    {
      get
      {
        // Entry point blocks that share the entry point's id, or an empty sequence when there is
        // no entry point.
        return EntryPoint == null ? Enumerable.Empty<IConnectionBlock>() :
          AutomationDocument.GetBlocksForConnectableHostId( EntryPoint.UniqueId ).OfType<EntryPointBlock>();
      }
    }

    #endregion properties

    #region hostOverrides

    /// <summary>
    /// Both services are required up front, and CheckParamUsage can veto before any transaction
    /// opens. An exception or a cancel cancels the transaction; otherwise finally commits it.
    /// </summary>
    protected override void OnParamTypeChanging( ParamFitting fitting, Type newType, out bool cancel )
    {
      var changeService = Site.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
      if ( changeService == null )
        throw new ServiceNotAvailableException( typeof( IComponentChangeService ) );

      var host = Site.GetService( typeof( IDesignerHost ) ) as IDesignerHost;
      if ( host == null )
        throw new ServiceNotAvailableException( typeof( IDesignerHost ) );

      CheckParamUsage( fitting, newType, out cancel );
      if ( cancel )
        return;

      DesignerTransaction transaction = host.CreateTransaction( "Change parameter type" );
      try
      {
        ICollection<BaseEntryPointBlock> entryExitBlocks = GetEntryExitBlocks();
        //must first send on component changing events for all the involved blocks and 
        //connecting links to get the ports to clean up properly...
        foreach ( BaseEntryPointBlock block in entryExitBlocks )
        {
          changeService.OnComponentChanging( block, null );
          changeService.OnComponentChanging( block.ConnectableHost, null );
          //go through all the links and raise the component changing as well
          ConnectionBlock.SendLinkChangedEvents( block, changeService );
        }

        //change must occur before 'SetReturnType' in situations where changing the
        //return type for the exit point has a corresponding changed entry point exit point node.
        if ( fitting.ParamInfo.Name != RESULT_NAME )
        {
          // Ordinary parameters change through the param host, and a false return cancels the
          // whole change.
          cancel = !ParamHost.ChangeParameterType( fitting.ParamInfo.Name, newType );
        }
        else
        {
          // Making Result void while links are attached asks the user first. Agreeing makes the
          // port unconnectable. Declining cancels and returns, and transaction is set to null so
          // finally does not commit it.
          if ( newType == typeof( void ) && fitting.Port.LinksCount > 0 )
          {
            DialogResult result = MessageBox.Show( "Making the Result Type 'Void' will remove all connected links.  Do you wish to continue?",
              "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Warning );

            if ( result == DialogResult.No )
            {
              cancel = true;
              transaction.Cancel();
              transaction = null;
              return;
            }
            else
              fitting.Port.IsConnectable = false;
          }
          else
            fitting.Port.IsConnectable = true;

          //update exit point to reflect new return type...
          EntryPoint.SetReturnType( newType );
          // A change to the Result type is always accepted once it reaches this point.
          cancel = false;
        }

        if ( cancel )
        {
          transaction.Cancel();
          transaction = null;
        }
        else
        {
          //re-notify changed for all the entry and exit points.
          foreach ( BaseEntryPointBlock block in entryExitBlocks )
          {
            changeService.OnComponentChanged( block, null, null, null );
            changeService.OnComponentChanged( block.ConnectableHost, null, null, null );
          }
        }
      }
      catch
      {
        // Cancels before rethrowing; clearing the reference keeps finally from committing.
        if ( transaction != null )
        {
          transaction.Cancel();
          transaction = null;
        }

        throw;
      }
      finally
      {
        // Commits only when neither a cancel nor an exception has cleared the transaction.
        if ( transaction != null )
          transaction.Commit();
      }
    }

    /// <summary>
    /// Called when [title text changed].
    /// </summary>
    protected override void OnTitleTextChanged()
    {
      // The service must exist. Changing and changed events wrap the ExitPointName setter, which
      // also reports its own change on the ExitPoint host.
      var changeService = Site.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
      if ( changeService == null )
        throw new ServiceNotAvailableException( typeof( IComponentChangeService ) );

      //distinct blocks need 'distinct' property description notifications or the property explorer will show up as being out of
      //sync in two windows at the same time
      var descriptor = TypeDescriptor.GetProperties( this )[ "ExitPointName" ];
      changeService.OnComponentChanging( this, descriptor );

      ExitPointName = Title.Text;

      changeService.OnComponentChanged( this, descriptor, null, null );
    }

    /// <summary>
    /// Called when [title text changing].
    /// </summary>
    /// <param name="newText">The new text.</param>
    /// <param name="oldText">The old text.</param>
    /// <param name="cancel">if set to <c>true</c> [cancel].</param>
    protected override void OnTitleTextChanging( string newText, string oldText, out bool cancel )
    {
      // Blank or whitespace-only names, such as "  ", are rejected with a message and the edit is
      // cancelled.
      if ( string.IsNullOrWhiteSpace( newText ) )
      {
        MessageBox.Show( "Name of Exit Point cannot be empty.", "Invalid Name", MessageBoxButtons.OK, MessageBoxIcon.Error );
        cancel = true;
        return;
      }

      // Names must be unique among exit point blocks in the same automation document; the
      // comparison is exact and case-sensitive.
      if ( ExitPointNameExists( newText ) )
      {
        MessageBox.Show( "An Exit Point with the same name already exits", "Invalid Name",
          MessageBoxButtons.OK, MessageBoxIcon.Error );
        cancel = true;
        return;
      }

      cancel = false;
    }

    #endregion hostOverrides

    #region eventHandlers

    /// <summary>
    /// Handles the MethodSignatureChanged event of the EntryPoint control.
    /// </summary>
    private void EntryPoint_MethodSignatureChanged( object sender, EventArgs e )
    {
      //if  we are removing ignore it
      if ( !mRemoving )
      {
        // When the entry point's return type differs from the Result fitting's type, a new Result
        // info replaces the cached one so the port type follows. The host is then resynced and the
        // block laid out again.
        var fitting = GetResultFitting();
        var newType = EntryPoint.GetReturnType();

        if ( fitting.ParamInfo.ParameterType != newType )
        {
          // Built with the same arguments as in GetParameters, so both paths produce the same kind
          // of Result info, with renaming disabled.
          mResultParamInfo = new DynamicParameterInfo( RESULT_NAME, newType, false, true, -1, true );
          mResultParamInfo.CanRename = false;
          fitting.ReplaceParamInfo( mResultParamInfo );
        }

        if ( ExitPoint != null )
          ExitPoint.SyncWithSignature();

        Layout();
      }
    }

    #endregion eventHandlers

    #region methods

    /// <summary>
    /// Linear search by name over the fittings; returns null when no fitting is named Result.
    /// </summary>
    public IParamFitting GetResultFitting()
    {
      foreach ( ParamFitting paramFitting in mFittingList )
      {
        if ( paramFitting.ParamInfo.Name == RESULT_NAME )
          return paramFitting;
      }

      return null;
    }

    /// <summary>
    /// Determines whether [is last exit point].
    /// </summary>
    /// <returns><c>true</c> if [is last exit point]; otherwise, <c>false</c>.</returns>
    private bool IsLastExitPoint()
    {
      // True when the designer's document holds no ExitPointBlock other than this one.
      var designer = ( Automator ) HierarchyHelper.GetDesignComponentForInstance( EntryPoint );

      foreach ( GoObject obj in ( GoDocument )designer.AutomationDocument )
      {
        if ( obj is ExitPointBlock && obj != this )
          return false;
      }

      return true;
    }

    private bool ExitPointNameExists( string name )
    {
      // Scans the same document as IsLastExitPoint, excluding this block so that keeping its own
      // name is not a clash.
      var designer = ( Automator ) HierarchyHelper.GetDesignComponentForInstance( EntryPoint );

      foreach ( GoObject obj in ( GoDocument )designer.AutomationDocument )
      {
        if ( obj is ExitPointBlock && obj != this && ( ( ExitPointBlock )obj ).Title.Text == name )
          return true;
      }

      return false;
    }

    /// <summary>
    /// Cleans up the links connected to this block.
    /// </summary>
    private void CleanUpLinks()
    {
      // Finds the document through the entry point's designer and returns quietly if either is
      // missing. Each link is cast to AutomationLink before cleanup.
      var designer = ( Automator ) HierarchyHelper.GetDesignComponentForInstance( EntryPoint );
      if ( designer == null )
        return;

      var document = designer.AutomationDocument as AutomationDocument;
      if ( document == null )
        return;

      foreach ( IGoLink link in Links )
      {
        var automationLink = ( AutomationLink )link;
        automationLink.DoCleanup( document );
      }
    }

    #endregion methods

    #region ParamHost override

    /// <summary>
    /// The entry point's output parameters come first and Result last; for example, outputs X and Y
    /// give [X, Y, Result].
    /// </summary>
    protected override DynamicParameterInfo[] GetParameters()
    {
      //create a dynamcparam based on the entrypoint return type
      List<DynamicParameterInfo> paramsInfo = new List<DynamicParameterInfo>( EntryPoint.GetOutputParameters() );

      //bool make sure we don't kill our result for deserialization
      if ( mResultParamInfo == null )
      {
        // The Result type comes from the entry point's current return type.
        mResultParamInfo = new DynamicParameterInfo( RESULT_NAME, EntryPoint.GetReturnType(), false, true, -1, true );
        mResultParamInfo.CanRename = false;
      }

      paramsInfo.Add( mResultParamInfo );

      return paramsInfo.ToArray();
    }

    #endregion ParamHost override

    #region BaseEntryPointBlock override

    protected override MemberInfo GetExecutionMember()
    {
      // Looks up EntryPoint.MethodComplete by name with reflection.
      return typeof( EntryPoint ).GetMethod( "MethodComplete" );
    }

    protected override string GetImageLocation()
    {
      return "RaltaRix.Automation.Design.ConnectionBlocks.End.ico";
    }

    /// <summary>
    /// Gets all blocks associated so that this block can help
    /// force updates in the ParamBlockForm.
    /// </summary>
    /// <returns></returns>
    protected override ICollection<RaltaRix.Automation.Design.IConnectionBlock>
      GetAssociatedBlocks()
    {
      // This block first, then every block registered for the entry point's id.
      var list = new List<IConnectionBlock>( 1 ) { this };
      //cross reference to entry point for all return points associated.
      list.AddRange( AutomationDocument.GetBlocksForConnectableId( EntryPoint.UniqueId ) );
      return list;
    }

    /// <summary>
    /// If controls have the same name but are of different types and we are in a direct association
    /// of types.  This is currently used by the base entry point to limit form updates when association 
    /// will notice no change in parameters.  
    /// </summary>
    /// <param name="block">The block.</param>
    /// <param name="parameterFitting">The parameter fitting.</param>
    /// <returns></returns>
    protected override bool IsAssociatedToParameter(
      RaltaRix.Automation.Design.IConnectionBlock block,
      ParamFitting parameterFitting )
    {
      //our exit points should never consider entry points as directly associated because 
      //they have all same properties but do not utilize the result property
      if ( block is EntryPoint )
        return false;

      return base.IsAssociatedToParameter( block, parameterFitting );
    }

    public override IConnectionPort GetDataPort( string propertyName, bool input )
    {
      // Result is matched case-insensitively here, so "result" also returns the Result port.
      if ( RESULT_NAME.Equals( propertyName, StringComparison.OrdinalIgnoreCase ) )
        return GetResultFitting().Port;

      return base.GetDataPort( propertyName, input );
    }

    public override IConnectionPort GetPort( string memberName, MemberTypes memberType, bool inPort,
      ComponentIdentity memberComponentId )
    {
      // Matched exactly and only for property members; other names and member kinds go to the
      // base.
      if ( memberType == MemberTypes.Property && memberName == RESULT_NAME
        && memberName == RESULT_NAME )
      {
        return GetResultFitting().Port;
      }

      return base.GetPort( memberName, memberType, inPort, memberComponentId );
    }

    #endregion BaseEntryPointBlock override

    #region ICloneableBlock Members

    /// <summary>
    /// Initializes the block for the specified connectable host.
    /// </summary>
    /// <param name="connectableHost">The connectable host.</param>
    /// <param name="serviceProvider">The service provider.</param>
    /// <param name="initialCreate">if set to <c>true</c> indicates this is the initial creation of the block.</param>
    public override void InitializeBlock( IConnectableHost connectableHost,
      IServiceProvider serviceProvider, bool initialCreate )
    {
      //parameters loaded during base initialize
      base.InitializeBlock( connectableHost, serviceProvider, initialCreate );

      // Only the first creation of a real exit point sends this notification.
      if ( initialCreate && ConnectableHost as ExitPoint != null )
      {
        var changeService = serviceProvider.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
        if ( changeService == null )
          throw new ServiceNotAvailableException( typeof( IComponentChangeService ) );

        //need to send a change notification for the ExitPointName before returning all blocks to the 'valid' state
        changeService.OnComponentChanged( ConnectableHost, null, null, null );
      }

      if ( ExitPoint != null )
        Title.SetText( ExitPoint.DisplayName, false );

      // Keeps the Result fitting in step with the entry point's signature.
      EntryPoint.MethodSignatureChanged += new EventHandler( EntryPoint_MethodSignatureChanged );
      // The service is optional; without it, renames on the entry point are not mirrored.
      mMemberChangeService = ConnectableHost.Site.GetService(
        typeof( RaltaRix.DynamicMembers.IMemberChangeService ) ) as RaltaRix.DynamicMembers.IMemberChangeService;

      if ( mMemberChangeService != null )
        mMemberChangeService.MemberRenamed += new EventHandler<RaltaRix.DynamicMembers.MemberRenameEventArgs>(
          mMemberChangeService_MemberRenamed );

      if ( ExitPoint == null )
      {
        //this is a dangling exit point, its title can't be edited
        Title.Editable = false;
      }
    }

    /// <summary>
    /// Updates the style.
    /// </summary>
    public override void UpdateStyle()
    {
      base.UpdateStyle();

      // The theme colors override whatever base.UpdateStyle set.
      mBackColor = mAutomationThemeService.ExitPointHeaderColor;
      Title.TextColor = mAutomationThemeService.ExitPointTitleTextColor;
    }

    /// <summary>
    /// Mirrors only property renames on this exit point's own entry point, and only when the exit
    /// point already has a property with the old name. For example, renaming entry point property A
    /// to B renames A to B here.
    /// </summary>
    private void mMemberChangeService_MemberRenamed( object sender, RaltaRix.DynamicMembers.MemberRenameEventArgs e )
    {
      if ( ConnectableHost == null || ConnectableHost.Site == null )
        return;

      if ( EntryPoint == null || ExitPoint == null )
        return;

      if ( e.InstanceUniqueId != EntryPoint.UniqueId )
        return;

      if ( e.MemberInfo.MemberType != MemberTypes.Property )
        return;

      var existingPropertyInfo = ExitPoint.DynamicMembers.GetProperty( e.MemberInfo.Name );
      if ( existingPropertyInfo != null )
      {
        ExitPoint.DynamicMembers.RenameProperty( e.MemberInfo.Name, e.NewName, false );
      }
    }

    public override void OnRemove()
    {
      // The flag is set first so the signature handler ignores the changes below. Links are
      // cleaned up even when the later checks return early.
      mRemoving = true;
      CleanUpLinks();

      //since we have a designer we need to make sure the exit points
      //are cleaned up when this is removed.
      if ( Site == null || EntryPoint == null || EntryPoint.Removing )
        return;

      if ( mMemberChangeService != null )
      {
        mMemberChangeService.MemberRenamed -= new EventHandler<RaltaRix.DynamicMembers.MemberRenameEventArgs>( mMemberChangeService_MemberRenamed );
        mMemberChangeService = null;
      }

      //if this is the last exit point remove them all...
      if ( IsLastExitPoint() )
      {
        //remove all the parameters in our list as this is the last exit
        //point
        foreach ( ParamFitting fitting in mFittingList )
        {
          // Parameters are removed by their displayed text, and that includes the Result fitting.
          EntryPoint.RemoveParameter( fitting.ParamText.Text );
        }

        // Once no exit point remains, the entry point returns nothing.
        EntryPoint.SetReturnType( typeof( void ) );
      }
    }

    /// <summary>
    /// Deserializes the specified navigator.
    /// </summary>
    /// <param name="navigator">The navigator.</param>
    /// <param name="serviceProvider">The service provider.</param>
    public override void Deserialize( XPathNavigator navigator, IServiceProvider serviceProvider )
    {
      // Title and EventName are optional elements; a missing element or a missing Value attribute
      // leaves the current value unchanged.
      base.Deserialize( navigator, serviceProvider );

      XPathNavigator custom = SerializationHelper.SelectSingleNavigator( navigator, "Title" );
      if ( custom != null )
      {
        object val = SerializationHelper.GetAttributeValue( custom, "Value", ( string )null );
        if ( val != null )
          Title.Text = Convert.ToString( val );
      }

      custom = SerializationHelper.SelectSingleNavigator( navigator, "EventName" );
      if ( custom != null )
      {
        object val = SerializationHelper.GetAttributeValue( custom, "Value", ( string )null );
        if ( val != null )
          mEventName = Convert.ToString( val );
      }
    }

    /// <summary>
    /// Serializes the specified document.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public override XmlElement Serialize( XmlDocument document, string name,
      IServiceProvider serviceProvider )
    {
      // The block type attribute records which block class was written. Title and EventName use
      // the same element names that Deserialize reads.
      var returnNode = base.Serialize( document, name, serviceProvider );
      ConnectionBlock.AddBlockTypeAttribute( document, returnNode, GetType() );
      returnNode.AppendChild( ConnectionBlock.CreateSimpleElement( document, "Title", Title.Text ) );
      returnNode.AppendChild( ConnectionBlock.CreateSimpleElement( document, "EventName", mEventName ) );

      return returnNode;
    }

    #endregion ICloneableBlock Members

    /// <summary>
    /// Uses the same changing, change, changed sequence as OnParamTypeChanging, but only for the
    /// Result type. It recomputes the best width before layout so the new type fits, and commits,
    /// or cancels and rethrows.
    /// </summary>
    public void UpdateResultParamType( Type newParamType )
    {
      if ( newParamType == null )
        throw new ArgumentNullException( "newParamType" );

      var changeService = Site.GetService<IComponentChangeService>( true );
      if ( changeService == null )
        throw new ServiceNotAvailableException( typeof( IComponentChangeService ) );

      var designerHost = Site.GetService<IDesignerHost>( true );
      if ( designerHost == null )
        throw new ServiceNotAvailableException( typeof( IDesignerHost ) );

      using ( var transaction = designerHost.CreateTransaction( "Update legacy unit test blocks." ) )
      {
        try
        {
          // This descriptor is passed in the final changed event for the host.
          MemberDescriptor controlsProperty = TypeDescriptor.GetProperties( ConnectableHost )[ "Controls" ];
          //must first send on component changing events for all the involved blocks and 
          //connecting links to get the ports to clean up properly...
          changeService.OnComponentChanging( this, null );
          changeService.OnComponentChanging( ConnectableHost, null );
          ConnectionBlock.SendLinkChangedEvents( this, changeService );

          //change the legacy param type.
          EntryPoint.SetReturnType( newParamType );
          var bestWidth = GetBestWidth();
          Layout( bestWidth );
          changeService.OnComponentChanged( this, null, null, null );
          changeService.OnComponentChanged( ConnectableHost, controlsProperty, null, null );
          transaction.Commit();
        }
        catch
        {
          transaction.Cancel();
          throw;
        }
      }
    }

    /// <summary>
    /// Matches alias name and exact parameter type against the entry point's parameters; for
    /// example, ("Count", int) does not match a Count parameter of type long.
    /// </summary>
    public bool ContainsParam( string paramName, Type paramType )
    {
      if ( string.IsNullOrEmpty( paramName ) )
        throw new ArgumentNullException( "paramName" );

      if ( paramType == null )
        throw new ArgumentNullException( "paramType" );

      return EntryPoint.GetParameters().Any(
        p => p.AliasName == paramName && p.ParameterType == paramType );
    }

    /// <summary>
    /// Removing an exit point leaves its sibling blocks in place.
    /// </summary>
    public override bool DeleteSiblingsOnRemove
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Removal is never vetoed here.
    /// </summary>
    public bool CanRemove()
    {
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
  }
}

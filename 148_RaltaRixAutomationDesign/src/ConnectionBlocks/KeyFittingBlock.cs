/*
 * Builds and maintains the key table inside a connection block. Each cloneable context under the
 * host's base instance gets one row: an icon, a dropdown label that picks which key attribute
 * applies, and the fittings that key produces. RefreshKeyContexts creates the rows.
 * UpdateUpstreamKeys and the override list decide which rows RefreshKeysToShow keeps visible.
 * LayoutKey rebuilds a row's fittings from its chosen attribute and then asks the parent block to
 * lay out again. Smart keys get one fitting per writable property of their type, and tokenized
 * keys get an editable text fitting whose value a tokenizer splits into one fitting per token,
 * with choices persisted as KeyInfo records on the connectable host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Northwoods.Go;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	/// <summary>
	/// The table containing the list of fittings for a given clone level.
	/// </summary>
	public class KeyFittingBlock : BaseBlock, IStyleable
	{
        private const int IMAGE_DROPDOWN_BUFFER = 5;
        /// <summary>
        /// Context ids of every cloneable context under the host's base instance. Only
        /// RefreshKeyContexts fills it; it is used to filter upstream ids and to answer
        /// HasCloneContext.
        /// </summary>
        private readonly List<RaltaRix.Design.ComponentIdentity> mKeyedContextIds = new List<RaltaRix.Design.ComponentIdentity>();
        /// <summary>
        /// Every key record, in the order RefreshKeyContexts created them, whether shown or hidden.
        /// </summary>
        private readonly ArrayList mKeyRecList = new ArrayList();
        /// <summary>
        /// The subset of mKeyRecList that RefreshKeysToShow chose to display; Layout, GetPort and
        /// VisibleKeyCount read only this list.
        /// </summary>
        private readonly ArrayList mKeysToShow = new ArrayList();
        /// <summary>
        /// Lookups from a row's label and from its context id back to its record, so label change
        /// events and id-based public calls can find the row they concern.
        /// </summary>
        private readonly Dictionary<EditableLabel, KeyRecord> mKeyRecFromLabel = new Dictionary<EditableLabel, KeyRecord>();
        private readonly Dictionary<RaltaRix.Design.ComponentIdentity, KeyRecord> mKeyRecFromContextId = new Dictionary<RaltaRix.Design.ComponentIdentity, KeyRecord>();
        /// <summary>
        /// Maps each tokenized key's editable text fitting to its row, so the fitting's
        /// ValueChanged and FittingReset handlers know which key changed; entries are added in
        /// LayoutKey and cleared only by RefreshKeyContexts.
        /// </summary>
        private readonly Dictionary<EditableFitting, KeyRecord> mTokenizedKeyRecFromFitting = new Dictionary<EditableFitting, KeyRecord>();
        private ConnectableHost mConnectableHost;
        private RaltaRix.Design.IComponentIndexService mComponentIndexService;
        private RaltaRix.Automation.Design.Services.IAutomationThemeService mAutomationThemeService;
		/// <summary>
		/// Backing store for the callback string property of each tokenized key, keyed by that
		/// property's name (the clone context id as text); created on the first set.
		/// </summary>
		private Dictionary<string, string> mTokenTextFromCloneContextId;
		private ConnectionBlock mParentBlock = null;
        /// <summary>
        /// Ids the user forced to be set in this block even though they are set upstream;
        /// RefreshKeysToShow shows an overridden row instead of hiding it.
        /// </summary>
        private readonly List<RaltaRix.Design.ComponentIdentity> mOverriddenKeys = new List<RaltaRix.Design.ComponentIdentity>();
        /// <summary>
        /// Upstream ids that are also keyed contexts of this block; UpdateUpstreamKeys drops all
        /// others.
        /// </summary>
        private readonly List<RaltaRix.Design.ComponentIdentity> mUpstreamKeys = new List<RaltaRix.Design.ComponentIdentity>();

		#region Construction
		/// <summary>
		/// Both services are resolved from the parent block's service provider and are required; a
		/// missing one throws ServiceNotAvailableException before any rows are built.
		/// </summary>
		public KeyFittingBlock( RaltaRix.Design.ComponentIdentity[] upstreamKeyedContexIds, ConnectionBlock parentBlock )
		{
			if( upstreamKeyedContexIds == null )
				throw new ArgumentNullException( "upstreamKeyedContexIds" );

			if( parentBlock == null )
				throw new ArgumentNullException( "parentBlock" );

			// get references to services we need
			this.mComponentIndexService = parentBlock.ServiceProvider.GetService( typeof( RaltaRix.Design.IComponentIndexService ) ) as RaltaRix.Design.IComponentIndexService;
			if( mComponentIndexService == null )
				throw new RaltaRix.ServiceNotAvailableException( typeof( RaltaRix.Design.IComponentIndexService ) );

			this.mAutomationThemeService = parentBlock.ServiceProvider.GetService( typeof( RaltaRix.Automation.Design.Services.IAutomationThemeService ) ) as RaltaRix.Automation.Design.Services.IAutomationThemeService;
			if( mAutomationThemeService == null )
				throw new RaltaRix.ServiceNotAvailableException( typeof( RaltaRix.Automation.Design.Services.IAutomationThemeService ) );

			// save references
			this.mConnectableHost = parentBlock.ConnectableHost;
			this.mParentBlock = parentBlock;

			// Rows must exist before upstream ids are filtered, because UpdateUpstreamKeys keeps
			// only ids that RefreshKeyContexts collected into mKeyedContextIds.
			RefreshKeyContexts();
			UpdateUpstreamKeys( upstreamKeyedContexIds );

			// setup
			this.Selectable = false;
			// The block itself can't be selected, edited or reshaped, but dragging it moves the
			// whole node.
			this.DragsNode = true;
			Editable = false;
			Reshapable = false;
			UpdateStyle();

			// Decides visibility and creates any missing KeyInfo records; the loop below then
			// builds fittings for every row, hidden ones included, without refreshing visibility
			// again for each row.
			RefreshKeysToShow();

			// layout each key
			foreach( KeyRecord keyRec in mKeyRecList )
				LayoutKey( (EditableLabel)keyRec.Label, false );
		}
		#endregion Construction

		#region Public Properties
		public RaltaRix.Design.ComponentIdentity[] OverridenIds
		{
			// Returns a new array, so changing it leaves the override list untouched.
			get { return mOverriddenKeys.ToArray(); }
		}

		public RaltaRix.Design.ComponentIdentity[] UpstreamKeyIds
		{
			get { return mUpstreamKeys.ToArray(); }
		}

		/// <summary>
		/// Returns the number of keys that have been set on this rule or were set upstream.
		/// </summary>
		public int VisibleKeyCount
		{
			// Counts only rows that RefreshKeysToShow kept, not every keyed context.
			get { return mKeysToShow.Count; }
		}
		#endregion Public Properties

		#region Public Methods
		public override void Layout( float width )
		{
			// Stacks the visible rows from the top, walking mKeysToShow from last to first, so the
			// row added last is drawn highest. Each row is its image and label, followed by its
			// fittings at full width, and the block's height becomes the total stacked height.
			mRect.Width = width;
			float keyTop = mRect.Top;
			
			for( int myKeyCount = mKeysToShow.Count - 1; myKeyCount >= 0; myKeyCount-- )
			{
				KeyRecord keyRec = (KeyRecord)mKeysToShow[ myKeyCount ];

				// layout key label within this key block
				keyRec.Label.Top = keyTop;
				// The image is first centered on the label to take its vertical position, then
				// moved to the left margin; the label then starts 5 units right of the image. With
				// width 200 and a 16-wide image, the label starts at left+24 and is 176 wide
				// (200-16-5-3).
				keyRec.Image.Center = keyRec.Label.Center;
				keyRec.Image.Left = mRect.Left + 3;
				keyRec.Label.Left = keyRec.Image.Right + ( float )5;
				keyRec.Label.Width = width - keyRec.Image.Width - 5f - 3f;
				keyTop = keyRec.Label.Bottom;

				foreach( FittingBlock fitting in keyRec.Fittings )
				{
					// Fittings created since the last layout are not yet children of this group,
					// so they are added before being positioned.
					if( !this.Contains( fitting ) )
						this.Add( fitting );

					fitting.Top = keyTop;
					fitting.Left = mRect.Left;
					fitting.Width = mRect.Width;
					fitting.Layout( mRect.Width );
					keyTop = fitting.Bottom;
				}

				// Adds the row's label, image and fittings, so a row that RefreshKeysToShow
				// removed while it was hidden appears again once it is shown.
				AddToBlock( keyRec );
			}
			mRect.Height = keyTop - mRect.Top;
		}

		/// <summary>
		/// Returns the best width. Must call Layout after getting the width because switching can occur.
		/// </summary>
		/// <returns></returns>
		public override float GetBestWidth()
		{
			// Takes the widest of every row's header and every fitting's own best width, across
			// all rows, shown or hidden. The header is 3 margin + image width + 5 gap + the label
			// width that LayoutKey cached, so a 16-wide image and a 60-wide label need 84.
			float width = 0.0f;

			foreach( KeyRecord keyRec in mKeyRecList )
			{
				float keyWidth = ( ( float )3 + keyRec.Image.Width + ( float )5 + ( float )keyRec.LabelWidth );
				if( width < keyWidth )
					width = keyWidth;

				// just for each fitting contained within this key block
				foreach( FittingBlock fitting in keyRec.Fittings )
				{
					float fittingWidth = fitting.GetBestWidth();
					if( width < fittingWidth )
						width = fittingWidth;
				}
			}
			return width;
		}

		/// <summary>
		/// Returns the in or out port of a visible fitting whose member has the given name.
		/// </summary>
		public IConnectionPort GetPort( string memberName, MemberTypes memberType, bool inPort )
		{
			// Searches only visible rows and returns the first fitting whose chosen port's member
			// name matches with a case-sensitive comparison. Returns null when nothing matches or
			// a fitting has no port on that side.
			foreach( KeyRecord keyRec in mKeysToShow )
			{
				foreach( FittingBlock fitting in keyRec.Fittings )
				{
					IConnectionPort port;
					if( inPort )
						port = fitting.InPort;
					else
						port = fitting.OutPort;

					if( port != null && string.Compare( port.MemberInfo.Name, memberName ) == 0 )
						return port;
				}
			}
			return null;
		}

		public bool IsOverriden( RaltaRix.Design.ComponentIdentity cloneContextId )
		{
			return mOverriddenKeys.Contains( cloneContextId );
		}

		public bool IsSetUpstream( RaltaRix.Design.ComponentIdentity cloneContextId )
		{
			// The list holds only ids filtered by UpdateUpstreamKeys, so an upstream id outside
			// this block's contexts gives false.
			return mUpstreamKeys.Contains( cloneContextId );
		}

		public void UpdateStyle()
		{
			// Reads the colors from the theme service on every call, so calling again picks up
			// current theme values; the gradient color is always white.
			base.UpdateBaseStyle( mAutomationThemeService );
			BackColor = mAutomationThemeService.KeyFittingBackgroundColor;
			BorderColor = mAutomationThemeService.GeneralBorderColor;
			mLabel.TextColor = mAutomationThemeService.KeyFittingTextColor;
			GradientColor = Color.White;
		}
		#endregion Public Methods

		#region Private Methods
		/// <summary>
		/// Layout the key for this key record then refresh the layout.
		/// </summary>
		/// <param name="editLabel"></param>
		private void LayoutKey( EditableLabel editLabel )
		{
			// Entry point for a key change: refreshes visibility before the row is rebuilt.
			LayoutKey( editLabel, true );
		}

		private void LayoutKey( EditableLabel editLabel, bool refreshKeysToShow )
		{
			// Rebuilds one row's fittings from the attribute selected in its label. It clears host
			// properties left by the previous key, removes the old fitting blocks, creates new
			// ones, caches the label width for GetBestWidth and relays out the parent. Any
			// exception is caught and shown in a message box, so callers see a normal return.
			if( refreshKeysToShow )
			    RefreshKeysToShow();

			try
			{
				// The label must have been registered by RefreshKeyContexts; otherwise the
				// exception thrown here goes straight to the message box below.
				if( !mKeyRecFromLabel.ContainsKey( editLabel ) )
					throw new NullReferenceException( "Could not find Key Record for EditLabel." );

				KeyRecord keyRec = mKeyRecFromLabel[ editLabel ];

				// clear any overriden values
				ConnectableHost.ClearTokenizedKeyProperties( mConnectableHost, keyRec.CloneContextId, keyRec.KeyAttribute.Name );

				// remove all fittings
				foreach( FittingBlock fitting in keyRec.Fittings )
				{
					// Taken out of this group only; Layout adds the new fittings when it next
					// runs.
					Remove( fitting );
				}
				keyRec.Fittings.Clear();

				#region Smart Key
				// if this key is a Smart Key...
				if( keyRec.KeyType == CloneKeyType.Smart && mKeysToShow.Count > 0 )
				{
					// for each read/write property of the Smart Key Type, create a fitting.
					PropertyInfo[] propInfos = keyRec.SmartKeyAttribute.Type.GetProperties();
					// Each writable property of the smart key type maps to a dynamic host property
					// named from the context id, key name and property name; read-only properties
					// get no fitting.
					foreach( PropertyInfo propInfo in propInfos )
					{
						if( propInfo.CanWrite )
						{
							// The id comes from the host's extended properties, with Empty as the
							// fallback, so the fitting is bound to the connectable host rather
							// than to the clone.
							RaltaRix.Design.ComponentIdentity id = (RaltaRix.Design.ComponentIdentity)RaltaRix.Design.ExtendedProperty.GetValue( mConnectableHost, RaltaRix.Design.ExtendedProperty.UniqueId, RaltaRix.Design.ComponentIdentity.Empty );

							string destPropName = ConnectableHost.BuildSmartKeyPropName( keyRec.CloneContextId, keyRec.SmartKeyAttribute.Name, propInfo.Name );
							PropertyInfo destProp = RaltaRix.Reflection.Reflector.GetProperty( destPropName, mConnectableHost );
							// If the host lacks the named dynamic property, the exception is
							// reported by the catch below, and the row keeps only the fittings
							// added before it.
							if( destProp == null )
								throw new NullReferenceException( "Connectable Host did not have a dynamic property for a Smart Key named: " + destPropName );

							DataFitting fitting = new DataFitting( id, destProp, propInfo.Name, mConnectableHost.Site );

							// create a fitting block around it and add it to this key block
							FittingBlock block = new FittingBlock();
							block.Initialize( fitting, this.mConnectableHost, this.mParentBlock.ServiceProvider );
							block.BackColor = Color.Transparent;
							keyRec.Fittings.Add( block );
						}
					}
				}
				#endregion Smart Key

				#region Tokenized Key
				// else if this key is a Tokenized Key...
				else if( keyRec.KeyType == CloneKeyType.Tokenized )
				{
					// The text box is bound to a callback property named after the context id,
					// whose get and set go through GetKeyTokenText and SetKeyTokenText, so the
					// entered text is held in mTokenTextFromCloneContextId rather than on a
					// component.
					RaltaRix.DynamicMembers.CallbackPropertyInfo propInfo = new RaltaRix.DynamicMembers.CallbackPropertyInfo( keyRec.CloneContextId.ToString(), typeof( string ), true, true,
																	  new RaltaRix.DynamicMembers.GetValueDelegate( this.GetKeyTokenText ),
																	  new RaltaRix.DynamicMembers.SetValueDelegate( this.SetKeyTokenText ) );
					// The stored KeyInfo supplies the last entered text and the tokens parsed from
					// it, which are replayed below without running the tokenizer again.
					KeyInfo keyInfo = ConnectableHost.GetKeyInfo( mConnectableHost, keyRec.CloneContextId );

					RaltaRix.Design.ProvidesTokenizedKeyAttribute tokKeyAttribute = (RaltaRix.Design.ProvidesTokenizedKeyAttribute)keyRec.KeyAttribute;

					// set default value.
					propInfo.SetValue( this, keyInfo.TokenizedText, null );
					// Deletion is offered only when the stored text differs from the prompt
					// message, that is, once the user has entered real text.
					bool allowDeletion = ( keyInfo.TokenizedText != tokKeyAttribute.TextEntryMessage );
					UITypeEditor keyTextEditor = TypeDescriptor.GetEditor( tokKeyAttribute.TokenizerClass, typeof( UITypeEditor ) ) as UITypeEditor;
					EditableFitting editFitting;
					// If no UITypeEditor is registered for the tokenizer class, the plain text-box
					// constructor is used; otherwise the editor is passed so the fitting can open
					// it.
					if( keyTextEditor == null )
						editFitting = new EditableFitting( RaltaRix.Design.ExtendedProperty.GetUniqueId( mConnectableHost ), propInfo, RaltaRix.Design.ExtendedProperty.GetUniqueId( mConnectableHost ), propInfo, FittingEditStyle.Contextual_TextBox, tokKeyAttribute.TextEntryMessage, tokKeyAttribute.TextEntryMessage, allowDeletion, mConnectableHost.Site );                    
					else
						editFitting = new EditableFitting( RaltaRix.Design.ExtendedProperty.GetUniqueId( mConnectableHost ), propInfo, FittingEditStyle.Contextual_TextBox, tokKeyAttribute.TextEntryMessage, tokKeyAttribute.TextEntryMessage, allowDeletion, keyTextEditor, mConnectableHost.Site, null );                    
					// Both ports are hidden so the text box itself can't be wired; only the token
					// fittings added below connect.
					editFitting.PropertyOnHost = true;
					editFitting.HideInPort = true;
					editFitting.HideOutPort = true;
					// Editing the text re-tokenizes it and rebuilds the token fittings; a reset
					// restores the prompt text and drops the tokens.
					editFitting.ValueChanged += new ValueChangedEventHander( tokenTextFitting_ValueChanged );

					// gain notification for when the fitting is reset back to its original state
					editFitting.FittingReset += tokenTextFitting_FittingReset;

					// create block around it
					EditableFittingBlock block = new EditableFittingBlock();
					block.Initialize( editFitting, this.mConnectableHost, this.mParentBlock.ServiceProvider );
					block.BackColor = Color.Transparent;
					keyRec.Fittings.Add( block );

					// save for future updates
					mTokenizedKeyRecFromFitting.Add( editFitting, keyRec );

					// for each token there is a corresponding (created) property
					foreach( string token in keyInfo.Tokens )
					{
						// Same construction as in tokenTextFitting_ValueChanged, but driven by
						// tokens saved earlier instead of freshly parsed ones.
						string destPropName = ConnectableHost.BuildTokenizedKeyPropName( keyRec.CloneContextId, keyRec.KeyAttribute.Name, token );
						PropertyInfo destProp = mConnectableHost.DynamicMembers.AddProperty( destPropName, typeof( string ), false, true ); // don't save to xml yet
                        DataFitting fitting = new DataFitting( mConnectableHost.UniqueId, destProp, token, mConnectableHost.Site );

						// create a fitting block around it and add it to this key block
						FittingBlock fittingBlock = new FittingBlock();
						fittingBlock.Initialize( fitting, this.mConnectableHost, this.mParentBlock.ServiceProvider );
						fittingBlock.BackColor = Color.Transparent;
						keyRec.Fittings.Add( fittingBlock );
					}
				}
				#endregion Tokenized Key
				// Cached so GetBestWidth can size this row's header from the label's current
				// width.
				keyRec.LabelWidth = editLabel.Width;
				// Asks the parent block to lay out again now that this row's fittings have
				// changed.
				mParentBlock.Layout();
			}
			catch( Exception ex )
			{
				string msg = "Error on layout of Key fitting." + Environment.NewLine + Environment.NewLine + ex.Message;
				MessageBox.Show( msg, "Automation Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		void tokenTextFitting_FittingReset( object sender, EventArgs e )
		{
			// Runs when the text fitting is reset. It drops the token fittings and stored tokens
			// and puts the stored text back to the prompt message, the same text a new tokenized
			// KeyInfo starts with.
			EditableFitting editFitting = (EditableFitting)sender;
			// The indexer throws KeyNotFoundException if LayoutKey never registered this fitting.
			KeyRecord keyRec = mTokenizedKeyRecFromFitting[ editFitting ];
			ResetTokenizedKey( keyRec );
			KeyInfo keyInfo = ConnectableHost.GetKeyInfo( mConnectableHost, keyRec.CloneContextId );
			if( keyInfo == null )
				throw new NullReferenceException( "Could not find KeyInfo on ConnectableHost associated with CloneContextId: " + keyRec.CloneContextId );
			keyInfo.TokenizedText = ( ( RaltaRix.Design.ProvidesTokenizedKeyAttribute )keyRec.KeyAttribute ).TextEntryMessage;
		}

		private void ResetTokenizedKey( KeyRecord keyRec )
		{
			// Index 0 is the editable text fitting that LayoutKey adds first, and the loop stops
			// before it, so only token fittings are removed. With three fittings (text plus two
			// tokens) it removes indices 2 and then 1.
			for( int i = keyRec.Fittings.Count - 1; i > 0; i-- )
			{
				Remove( ( FittingBlock )keyRec.Fittings[ i ] );
				keyRec.Fittings.Remove( keyRec.Fittings[ i ] );
			}

			// clear any overriden values
			ConnectableHost.ClearTokenizedKeyProperties( mConnectableHost, keyRec.CloneContextId, keyRec.KeyAttribute.Name );
			KeyInfo keyInfo = ConnectableHost.GetKeyInfo( mConnectableHost, keyRec.CloneContextId );
			if( keyInfo == null )
				throw new NullReferenceException( "Could not find KeyInfo on ConnectableHost associated with CloneContextId: " + keyRec.CloneContextId );
			// Clears the tokens in place on the host's KeyInfo, so a later LayoutKey won't
			// recreate the old token fittings.
			keyInfo.Tokens.Clear();
		}

		void tokenTextFitting_ValueChanged( object sender, ValueChangedEventArgs e )
		{
			// Handles edited token text. The old token fittings go first. A new tokenizer
			// instance, built through its parameterless constructor, checks the text against the
			// clone instance. On success the text and tokens are stored on the KeyInfo and one
			// data fitting is made per token.
			EditableFitting editFitting = (EditableFitting)sender;
			KeyRecord keyRec = mTokenizedKeyRecFromFitting[ editFitting ];
			// remove current fittings except the first fitting
			ResetTokenizedKey( keyRec );

			// get the IKeyTokenizer required to interpret this key text
			Type tokenizerType = ( (RaltaRix.Design.ProvidesTokenizedKeyAttribute)keyRec.KeyAttribute ).TokenizerClass;
			RaltaRix.Design.IKeyTokenizer tokenizer = (RaltaRix.Design.IKeyTokenizer)Activator.CreateInstance( tokenizerType );
			object cloneInstance = mComponentIndexService.GetInstance( keyRec.CloneContextId );

			string errorMessage;
			#region Ensure Validity of Text
			if( !tokenizer.Validate( (string)e.NewValue, cloneInstance, out errorMessage ) )
			{
				// After invalid text the row keeps only its text fitting, and the KeyInfo's tokens
				// stay cleared by the reset above; the stored text is not updated.
				MessageBox.Show( errorMessage );
				return;
			}
			#endregion Ensure Validity of Text

			// find or create a KeyInfo for this keyed clone context and set the new text.
			KeyInfo keyInfo = ConnectableHost.GetKeyInfo( mConnectableHost, keyRec.CloneContextId );
			keyInfo.TokenizedText = (string)e.NewValue;
			// Cleared again so the list holds only tokens from this text.
			keyInfo.Tokens.Clear();

			#region Create Fitting for each Token
			foreach( string token in tokenizer.GetTokens( (string)e.NewValue, cloneInstance ) )
			{
				keyInfo.Tokens.Add( token );

				// a corresponding (created) property will be used
				string destPropName = ConnectableHost.BuildTokenizedKeyPropName( keyRec.CloneContextId, keyRec.KeyAttribute.Name, token );
				PropertyInfo destProp = mConnectableHost.DynamicMembers.AddProperty( destPropName, typeof( string ), false, true ); // don't save to xml yet
                DataFitting fitting = new DataFitting( mConnectableHost.UniqueId, destProp, token, mConnectableHost.Site );

				// create a fitting block around it and add it to this key block
				FittingBlock fittingBlock = new FittingBlock();
				fittingBlock.Initialize( fitting, this.mConnectableHost, this.mParentBlock.ServiceProvider );
				fittingBlock.BackColor = Color.Transparent;
				keyRec.Fittings.Add( fittingBlock );
			}
			#endregion Create Fitting for each Token
			// Relays out the parent so the new token fittings are placed.
			mParentBlock.Layout();
		}

		private object GetKeyTokenText( string propertyName )
		{
			// Returns an empty string until any text has been set; after that, asking for a name
			// never set throws KeyNotFoundException.
			if( mTokenTextFromCloneContextId == null )
				return string.Empty;
			else
				return mTokenTextFromCloneContextId[ propertyName ];
		}

		private void SetKeyTokenText( string propertyName, object value )
		{
			if( mTokenTextFromCloneContextId == null )
				mTokenTextFromCloneContextId = new Dictionary<string, string>();
			// The value is cast to string, so a value of another type throws InvalidCastException.
			mTokenTextFromCloneContextId[ propertyName ] = (string)value;
		}

		private void AddToBlock( KeyRecord keyRec )
		{
			Add( keyRec.Label );
			Add( keyRec.Image );

			foreach( FittingBlock fitting in keyRec.Fittings )
				Add( fitting );
		}

		private void RemoveFromBlock( KeyRecord keyRec )
		{
			// Used by RefreshKeyContexts to take a row's objects out of this group before the
			// records are discarded.
			Remove( keyRec.Label );
			Remove( keyRec.Image );

			foreach( FittingBlock fitting in keyRec.Fittings )
				Remove( fitting );
		}

        private void UpdateUpstreamKeys( RaltaRix.Design.ComponentIdentity[] upstreamKeys )
		{
			// Replaces the upstream list with those given ids that are also keyed contexts here,
			// so it must run after RefreshKeyContexts; duplicates in the input are kept.
			mUpstreamKeys.Clear();

			foreach( RaltaRix.Design.ComponentIdentity cloneContextId in upstreamKeys )
			{
				if( mKeyedContextIds.Contains( cloneContextId ) )
					mUpstreamKeys.Add( cloneContextId );
			}
		}

        private void mEditLabel_ValueChanged( object sender, EventArgs e )
		{
			// Handles a new key chosen in a row's dropdown. The label has WrapChangesInTransaction
			// turned off, so this opens its own designer transaction. It raises changing
			// notifications for the parent block and host, sends link-changed events, rebuilds the
			// row, then raises changed notifications.
			EditableLabel editLabel = sender as EditableLabel;
			if( editLabel == null )
				throw new NullReferenceException( "Sender must be an EditLabel" );
			// ParentNode must be an IConnectionBlock; otherwise the cast throws before any
			// transaction is opened.
			IConnectionBlock block = (IConnectionBlock)this.ParentNode;

			#region Setup World-Changed events
			IComponentChangeService changeService = block.ConnectableHost.Site.GetService( typeof( IComponentChangeService ) ) as IComponentChangeService;
			if( changeService == null )
				throw new RaltaRix.ServiceNotAvailableException( typeof( IComponentChangeService ) );

			IDesignerHost host = block.ConnectableHost.Site.GetService( typeof( IDesignerHost ) ) as IDesignerHost;
			if( host == null )
				throw new RaltaRix.ServiceNotAvailableException( typeof( IDesignerHost ) );

			DesignerTransaction trans = host.CreateTransaction( "Change Key" );

			try
			{
				// notify the fitting changed
				changeService.OnComponentChanging( block, null );
				changeService.OnComponentChanging( block.ConnectableHost, null );

				// notify bound fittings changed
				ConnectionBlock.SendLinkChangedEvents( (Northwoods.Go.IGoNode)block, changeService );

				// LayoutKey refreshes visibility and catches its own errors, so a layout failure
				// shows a message and the transaction still commits.
				LayoutKey( editLabel );
				changeService.OnComponentChanged( block, null, null, null );

				// notify bound fittings changed
				changeService.OnComponentChanged( block.ConnectableHost, null, null, null );

			} 
			catch 
			{
				// make sure we rollback if something went wrong
				// but propogate the exception
				if( trans != null )
				{
					trans.Cancel();
					// Nulling the transaction stops the finally block from committing one that was
					// just cancelled.
					trans = null;
				}
				throw;
			}
			finally
			{
				// make sure we commit if all went well
				if( trans != null )
					trans.Commit();
			}
			#endregion Setup World-Changed events
		}

		/// <summary>
		/// Update layout for specific key identified by context id.
		/// </summary>
		/// <param name="cloneContextId"></param>
        public void LayoutKey( RaltaRix.Design.ComponentIdentity cloneContextId )
		{
			// validate that this context id has a key and this is the table that holds it.
			if( !mKeyRecFromContextId.ContainsKey( cloneContextId ) )
				return;

			// obtain key record from id
			KeyRecord keyRec = mKeyRecFromContextId[ cloneContextId ];

			// obtain referenced element.
			LayoutKey( ( EditableLabel )keyRec.Label, true );
		}

		/// <summary>
		/// Remove or add in keys from user presentation based on whether it is 
		/// contained in a Ruleset which rules this rule or overriden.
		/// Also adds in unset keys that were set in upstream rulesets.
		/// </summary>
		public void RefreshKeysToShow()
		{
			// Walks every row in creation order and skips instances that are not cloneable roots.
			// Each remaining row gets a KeyInfo, and it is shown unless it is set upstream without
			// an override or an earlier absolute key was reached. KeyInfos go back to the host
			// only when one was new: with rows A (normal), B (absolute) and C, A and B show and C
			// hides; if A is set upstream, only B shows.
			ArrayList keyInfos = new ArrayList();
			ArrayList rulesetKeysToWriteToXml = new ArrayList();
			bool anyNewKeysAdded = false;
			mKeysToShow.Clear();
			// A contextless host shows no keys; mKeysToShow was just cleared, so Layout draws
			// nothing.
			if( mConnectableHost.Contextless )
				return;

			// for each clone within the virtual switch
			bool limitKeysToFirst = false;
            foreach( KeyRecord keyRecord in mKeyRecList )
            {
                // find the instance
                object instance = mComponentIndexService.GetInstance( keyRecord.CloneContextId );

                // if this is a cloneable root
                if( RaltaRix.Utils.HierarchyHelper.IsCloneableRoot( instance as IComponent ) )
                {
                    // determine if this key was set upstream.  we'll display it in a different color.
                    bool setUpstream = mUpstreamKeys.Contains( keyRecord.CloneContextId );
                    // An override wins over upstream, so an overridden row is treated as set here.
                    if( mOverriddenKeys.Contains( keyRecord.CloneContextId ) )
                        setUpstream = false;

                    // Only smart keys record a type name in their KeyInfo; other kinds keep the
                    // empty string.
                    string instanceType = "";
                    if( keyRecord.KeyAttribute != null )
                    {
                        RaltaRix.Design.ProvidesSmartKeyAttribute smartKeyAttribute = keyRecord.KeyAttribute as RaltaRix.Design.ProvidesSmartKeyAttribute;
                        if( smartKeyAttribute != null )
                            instanceType = smartKeyAttribute.Type.FullName;
                    }

                    // determine the CloneKeyType
                    CloneKeyType cloneKeyType;
                    if( keyRecord.KeyAttribute is RaltaRix.Design.ProvidesSmartKeyAttribute )
                        cloneKeyType = CloneKeyType.Smart;
                    else if( keyRecord.KeyAttribute is RaltaRix.Design.ProvidesTokenizedKeyAttribute )
                        cloneKeyType = CloneKeyType.Tokenized;
                    else
                        cloneKeyType = CloneKeyType.Normal;

                    // find or create a KeyInfo for this instance
                    KeyInfo keyInfo = ConnectableHost.GetKeyInfo( mConnectableHost, keyRecord.CloneContextId );

                    // make sure everything is constructed.  set other parameters and order of store
                    // appropriately along with a ruleset key if necessary
                    if( keyRecord.KeyAttribute != null && ( keyInfo == null || keyInfo.KeyName != keyRecord.KeyAttribute.Name ) )
                    {
                        // A new KeyInfo is built when none is stored or its key name no longer
                        // matches the selected attribute.
                        anyNewKeysAdded = true;
                        keyInfo = new KeyInfo( keyRecord.KeyAttribute.Name, keyRecord.CloneContextId, instanceType, cloneKeyType, setUpstream );

                        // if we have a tokenized key, set to text entry message.
                        if( cloneKeyType == CloneKeyType.Tokenized )
                            keyInfo.TokenizedText = ( ( RaltaRix.Design.ProvidesTokenizedKeyAttribute )keyRecord.KeyAttribute ).TextEntryMessage;
                    }
                    else
                    {
                        // An existing matching KeyInfo is reused and only its upstream flag is
                        // updated; this alone does not set anyNewKeysAdded.
                        keyInfo.SetUpstream = setUpstream;
                    }

                    // add keyinfo for storage to xml
                    keyInfos.Add( keyInfo );

                    // show this key, otherwise remove it from presentation
                    if( !limitKeysToFirst && !setUpstream )
                    {
                        if( instance == null )
                            throw new NullReferenceException( "Could not find component instance for CloneContextId: " + keyRecord.CloneContextId );
                        mKeysToShow.Add( keyRecord );
                        rulesetKeysToWriteToXml.Add( keyRecord.CloneContextId );
                    }
                    else
                    {
                        // Label and image are always added and removed together, so checking the
                        // image alone tells whether the header is present.
                        if( Contains( keyRecord.Image ) )
                        {
                            Remove( keyRecord.Image );
                            Remove( keyRecord.Label );
                        }

                        foreach( FittingBlock fitting in keyRecord.Fittings )
                        {
                            if( Contains( fitting ) )
                                Remove( fitting );
                        }
                    }

                    // if this key's clone is an absolute clone
                    if( keyRecord.KeyAttribute != null && keyRecord.KeyAttribute.Absolute )
                    {
                        // we don't want to show any following keys.
                        limitKeysToFirst = true;
                    }
                }
            }

			#region If Any Keys were added
			// The array holds a KeyInfo for every cloneable-root row processed above, not just the
			// new ones.
			if( anyNewKeysAdded )
				ConnectableHost.SetKeyInfos( mConnectableHost, (KeyInfo[])keyInfos.ToArray( typeof( KeyInfo ) ) );
			#endregion If Any Keys were added
		}

		/// <summary>
		/// Updates the internal list of embedded contexts (which are always keyable).
		/// </summary>
		public void RefreshKeyContexts()
		{
			// clear all key-related structures
			mKeysToShow.Clear();
			// Discards every row and builds one new row per cloneable context id found under the
			// host's base instance. Each row gets an icon and a dropdown label listing the type's
			// key attributes plus a default "None", with the current selection restored from
			// storage. Visibility is not recomputed here, so callers follow with
			// UpdateUpstreamKeys and RefreshKeysToShow.
			mKeyRecFromLabel.Clear();
			mKeyRecFromContextId.Clear();
			mTokenizedKeyRecFromFitting.Clear();
			mOverriddenKeys.Clear();
			mUpstreamKeys.Clear();

			// Overrides and upstream ids are also cleared, so both must be supplied again after a
			// rebuild.
			mKeyedContextIds.Clear();

			// remove box and label/image
			foreach( KeyRecord keyRec in mKeyRecList )
				RemoveFromBlock( keyRec );
			mKeyRecList.Clear();
			
			// add in keyed contextids which are only embedded contexts
			mKeyedContextIds.AddRange( RaltaRix.Utils.HierarchyHelper.GetCloneContextIdList( ConnectableHost.GetBaseInstance( mConnectableHost, null ) ) );

			// build up a default providesKeyAttribute.  while we could use ProvidesKeyAttribute.Default, doing so
			// would cause the static attribute to become dirty (since we assign its text property the name of the Clone instance).
            RaltaRix.Design.ProvidesKeyAttribute providesKeyAttribute = new RaltaRix.Design.ProvidesKeyAttribute( "None" );

			// create a key for each clone
			foreach( RaltaRix.Design.ComponentIdentity cloneContextId in mKeyedContextIds )
			{
				// find the instance
				object instance = mComponentIndexService.GetInstance( cloneContextId );
				// Every listed id must resolve to a component; otherwise the rebuild stops with an
				// exception.
				if( instance == null )
					throw new NullReferenceException( "Could not find component instance for CloneContextId: " + cloneContextId );
				
				// obtain uiTypeEditor section
				Type instanceType = RaltaRix.Reflection.Reflector.GetTypeFromInstance( instance, false );

				// Attributes are keyed by name, and the "None" entry goes in first, so a type
				// declaring a key attribute with that same name, or two with one name, makes
				// Hashtable.Add throw ArgumentException.
				Hashtable keyAttributeHash = new Hashtable();
				// by default, there's always a "none" key
				keyAttributeHash.Add( providesKeyAttribute.Name, providesKeyAttribute );
                foreach (RaltaRix.Design.ProvidesKeyAttribute providesKeyAttrib in RaltaRix.Utils.HierarchyHelper.GetProvidesKeyAttributes(instanceType))
				{
					keyAttributeHash.Add( providesKeyAttrib.Name, providesKeyAttrib );
				}

				if( keyAttributeHash.Count == 0 )
					throw new ApplicationException( "Cloneable Type: " + instanceType.FullName + " must have at least one [ProvidesKey] attribute." );

				KeyRecord keyRec = new KeyRecord();
				keyRec.CloneContextId = cloneContextId;

				// put image into key record
				Bitmap bmpImage = RaltaRix.ImageHelper.GetImageFromEmbeddedFile( "RaltaRix.Automation.Design.ConnectionBlocks.Key.bmp" ) as Bitmap;
				keyRec.Image = new Northwoods.Go.GoImage();
				bmpImage = ImageHelper.MakeTransparent( bmpImage );
				keyRec.Image.Image = bmpImage;
				keyRec.Image.Editable = false;
				keyRec.Image.Reshapable = false;
				keyRec.Image.Resizable = false;
				keyRec.Image.DragsNode = true;
				keyRec.Image.Selectable = false;
				keyRec.Image.AutoRescales = false;

				// set the edit value of the edit box/combo box
				object[] items = new object[ keyAttributeHash.Count ];
				// Hashtable enumeration order is unspecified, so the dropdown items don't follow
				// declaration order.
				keyAttributeHash.Values.CopyTo( items, 0 );
				object editValue = null;

                // The selected key is resolved in order: a stored KeyInfo for this context, then
                // the type's DefaultKey attribute, then "None". A stored key name the type no
                // longer offers gives null from the Hashtable and falls through to the next step.
                foreach (KeyInfo keyInfo in mConnectableHost.KeyInfos)
				{
					if( keyInfo.CloneContextId == keyRec.CloneContextId )
					{
						editValue = keyAttributeHash[ keyInfo.KeyName ];
						break;
					}
				}

				// if not found...try Default attr on instanceType
				if( editValue == null )
				{
                    RaltaRix.Design.DefaultKeyAttribute defKeyAttr = RaltaRix.Utils.HierarchyHelper.GetSingleAttribute(instanceType, typeof(RaltaRix.Design.DefaultKeyAttribute), true) as RaltaRix.Design.DefaultKeyAttribute;
					if( defKeyAttr != null )
						editValue = keyAttributeHash[ defKeyAttr.Name ];
				}

				// no defaukt attr, use KeyAttr.Default
				if( editValue == null )
					editValue = providesKeyAttribute;

				UITypeEditor keyTypeEditor = new KeyTypeEditor( items );
				// The label holds the dropdown items, its record, and a reference back to this
				// block for its context menu.
				keyRec.Label = new KeyLabel( items, keyRec, this, keyTypeEditor, mParentBlock.ServiceProvider );

				// put edit label into key record
				keyRec.Label.Selectable = false;
				keyRec.Label.DragsNode = true;
				keyRec.Label.Editable = false;
                keyRec.Label.Wrapping = false;
				keyRec.Label.Reshapable = false;
				keyRec.Label.Multiline = false;
				keyRec.Label.Resizable = true;
				keyRec.Label.TransparentBackground = true;
				keyRec.Label.AutoResizes = true;
				keyRec.Label.EditValue = editValue;
				keyRec.Label.Text = editValue.ToString();
				// Needed because mEditLabel_ValueChanged opens its own transaction.
				keyRec.Label.WrapChangesInTransaction = false; // we'll handle our own transaction in the change event
				keyRec.Label.ValueChanged += new System.EventHandler( mEditLabel_ValueChanged );

				// save in key record
				mKeyRecList.Add( keyRec );
				// Duplicate ids in the context list would make these Dictionary.Add calls throw.
				mKeyRecFromLabel.Add( keyRec.Label, keyRec );
				mKeyRecFromContextId.Add( keyRec.CloneContextId, keyRec );
			}
		}

        /// <summary>
        /// Validate that this KeyBlock object is for a contextId -- either upstream or our own.
        /// </summary>
        public bool HasCloneContext( RaltaRix.Design.ComponentIdentity cloneContextId )
		{
			// since this key fitting block object contains the downstream keyed context, we simply need to test if we contain it.
			return mKeyedContextIds.Contains( cloneContextId );
		}

		/// <summary>
		/// Call when the upstream ids have changed then rebuild.
		/// </summary>
		/// <param name="upstreamKeyedContexIds"></param>
        public void ChangeUpstreamIds( RaltaRix.Design.ComponentIdentity[] upstreamKeyedContexIds )
		{
			// Order matters: filter the ids, then recompute visibility, then relay out the parent.
			UpdateUpstreamKeys( upstreamKeyedContexIds );
			RefreshKeysToShow();
			mParentBlock.Layout();
		}

		/// <summary>
		/// Remove a key from the override list.
		/// </summary>
		/// <param name="cloneContextId"></param>
        public void UseUpstreamKey( RaltaRix.Design.ComponentIdentity cloneContextId )
		{
			// Does nothing unless the id was overridden; once it is removed, RefreshKeysToShow
			// hides the row again if it is set upstream.
			if( mOverriddenKeys.Contains( cloneContextId ) )
			{
				mOverriddenKeys.Remove( cloneContextId );
				RefreshKeysToShow();
				mParentBlock.Layout();
			}
		}

		/// <summary>
		/// Mark the key as overriden - thus forcing it to be used in this rule
		/// and forcing it to write the key's XML.
		/// </summary>
		/// <param name="cloneContextId"></param>
        public void OverrideKey( RaltaRix.Design.ComponentIdentity cloneContextId )
		{
			if( !mOverriddenKeys.Contains( cloneContextId ) )
			{
				mOverriddenKeys.Add( cloneContextId );
				RefreshKeysToShow();
				// The row is rebuilt without a second visibility refresh, since RefreshKeysToShow
				// just ran; an id with no row throws KeyNotFoundException at this lookup.
				LayoutKey( ( EditableLabel )mKeyRecFromContextId[ cloneContextId ].Label, false );
				mParentBlock.Layout();
			}
		}

		/// <summary>
		/// Select non presented key from UI.
		/// </summary>
		/// <param name="cloneContextId"></param>
        public void SelectKey( RaltaRix.Design.ComponentIdentity cloneContextId )
		{
			// verify this key serializer is for this context
			if( !mKeyRecFromContextId.ContainsKey( cloneContextId ) )
				return;

			// Re-applies the stored key name to the label and falls back to a new "None" attribute
			// when the type no longer declares that key. It then marks the id overridden so the
			// row is shown and rebuilt.
			KeyRecord keyRecord = mKeyRecFromContextId[ cloneContextId ];
			// Returns quietly when nothing is stored for the id or its instance can't be found.
			KeyInfo keyInfo = ConnectableHost.GetKeyInfo( mConnectableHost, cloneContextId );
			if( keyInfo == null )
				return; // nothing to do

			object instance = mComponentIndexService.GetInstance( cloneContextId );
			if( instance == null )
				return; // nothing to do

			Type cloneType = RaltaRix.Reflection.Reflector.GetTypeFromInstance( instance, false );

			RaltaRix.Design.ProvidesKeyAttribute keyAttr = RaltaRix.Utils.HierarchyHelper.GetProvidesKeyAttribute(cloneType, keyInfo.KeyName) ?? new RaltaRix.Design.ProvidesKeyAttribute("None");

			// apply selection and text to label
			keyRecord.Label.EditValue = keyAttr;
			keyRecord.Label.Text = ( keyAttr ).ToString();

			if( !mOverriddenKeys.Contains( cloneContextId ) )
				mOverriddenKeys.Add( cloneContextId );

			RefreshKeysToShow();
			LayoutKey( ( EditableLabel )keyRecord.Label, false );
			mParentBlock.Layout();
		}

		/// <summary>
		/// Remove all overridden keys.
		/// </summary>
		public void ClearOverriddenKeys()
		{
			// Only empties the list; visibility isn't recomputed until the next RefreshKeysToShow.
			mOverriddenKeys.Clear();
		}
		#endregion Private Methods
		
		#region Nested KeyTypeEditorControl class
		/// <summary>
		/// Simple ListBox for selecting a key from the associated dropdown editor
		/// </summary>
		private class KeyTypeEditorControl : ListBox
		{
			#region Private Members
			private readonly IWindowsFormsEditorService mEditorService;
			#endregion Private Members
			#region Construction
			/// <summary>
			/// Construct a new Keyted ListBox control
			/// </summary>
			/// <param name="items">The IKeyedItem items to be added as items</param>
			/// <param name="serviceProvider">The service provider for the editor service</param>
			/// <param name="selectedValue">The selected value of this key (as embedded in the component)</param>
			public KeyTypeEditorControl( object[] items, IServiceProvider serviceProvider, object selectedValue )
			{
				if( items == null )
					throw new ArgumentNullException( "items" );
				
				// The editor service is required, since the list closes the dropdown through it.
				this.mEditorService = (IWindowsFormsEditorService)serviceProvider.GetService( typeof( IWindowsFormsEditorService ) );
				if( mEditorService == null )
					throw new RaltaRix.ServiceNotAvailableException( typeof( IWindowsFormsEditorService ) );

				this.BeginUpdate();
				try
				{
					this.Items.AddRange( items );
				}
				finally
				{
					this.EndUpdate();
				}
				// Preselects the current key so the list opens on it; a null value leaves nothing
				// selected.
				if( selectedValue != null )
					SelectedItem = selectedValue;
			}
			#endregion Construction
			#region Events
			/// <summary>
			/// When clicked, closes the ddl
			/// </summary>
			/// <param name="e"></param>
			protected override void OnClick( EventArgs e )
			{
				// A click that leaves nothing selected keeps the dropdown open.
				base.OnClick( e );
				// If the user selected something, commit it back to the grid
				if( SelectedItem != null )
					mEditorService.CloseDropDown();
			}

			/// <summary>
			/// When enter is pressed, close ddl
			/// </summary>
			/// <param name="e"></param>
			protected override void OnKeyDown( KeyEventArgs e )
			{
				base.OnKeyDown( e );
				if( e.KeyData == Keys.Enter )
					mEditorService.CloseDropDown();
			}

			#endregion Events
		}

		#endregion Nested KeyTypeEditorControl class
		#region Nested KeyTypeEditor class
		/// <summary>
		/// UI Editor for displaying the KeyTypeEditorControl
		/// </summary>
		private class KeyTypeEditor : UITypeEditor
		{
			#region Private Members
			private readonly object[] mKeyItems;
			#endregion Private Members

			#region Construction
			/// <summary>
			/// Construct a new KeyTypeEditor for the given items
			/// </summary>
			/// <param name="items">The IKeyedItem array of possible values</param>
			public KeyTypeEditor( object[] items )
			{
				// Holds the row's own item array, the same one passed to its label.
				this.mKeyItems = items;
			}
			#endregion Construction
			#region Public Methods

			/// <summary>
			/// GetEditStyle informs the grid that we display a DropDown editor
			/// </summary>
			/// <param name="context"></param>
			/// <returns></returns>
			public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
			{
				// Tells the host to show a dropdown rather than a modal dialog.
				return UITypeEditorEditStyle.DropDown;
			}

			/// <summary>
			/// Called when it is time to display the ddl to edit the current value
			/// </summary>
			/// <param name="context"></param>
			/// <param name="provider"></param>
			/// <param name="value"></param>
			/// <returns></returns>
			public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
			{
				// simple error check
				if( provider == null )
					return value;

				// display the dropdown control created for this key type
				IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) );
				if( editorService == null )
					return value; // no change
				// DropDownControl blocks until the dropdown closes, so the selection is read
				// afterwards; with nothing selected the old value is returned unchanged.
				KeyTypeEditorControl keyListBox = new KeyTypeEditorControl( mKeyItems, provider, value );
				keyListBox.Width = 100;
				keyListBox.Height = 100;
				editorService.DropDownControl( keyListBox );

				// if ok pressed, return new value
				if( keyListBox.SelectedItem != null )
					return keyListBox.SelectedItem;
				else
					return value; // no change
			}
			#endregion Public Methods
		}
		#endregion Nested KeyTypeEditor class

		#region Nested KeyLabel class
		/// <summary>
		/// Row label that shows a tooltip naming the keyed component and offers a context menu for
		/// going back to the upstream key.
		/// </summary>
		private class KeyLabel : EditableLabel, IContextMenuProvider
		{
			private readonly KeyRecord mKeyRecord;
			private readonly KeyFittingBlock mKeyFittingBlock;

			public KeyLabel( object[] items, KeyRecord keyRecord, KeyFittingBlock keyFittingBlock, UITypeEditor editor, IServiceProvider serviceProvider )
                : base( typeof( string ), null, "keyValue", editor, serviceProvider )
			{
				this.mKeyRecord = keyRecord;
				this.mKeyFittingBlock = keyFittingBlock;
			}

			public override string GetToolTip( Northwoods.Go.GoView view )
			{
                RaltaRix.Design.IComponentIndexService index = mServiceProvider.GetService( typeof( RaltaRix.Design.IComponentIndexService ) ) as RaltaRix.Design.IComponentIndexService;
				if( index == null )
					throw new RaltaRix.ServiceNotAvailableException( typeof( RaltaRix.Design.IComponentIndexService ) );

				string msg;
				// The tooltip names the component by its site name, or reports the missing id.
				IComponent instance = index.GetInstance( this.mKeyRecord.CloneContextId );
				if( instance == null )
					msg = "ERROR - Could not find component with ID: " + mKeyRecord.CloneContextId;
				else
                    msg = "Key for: " + instance.Site.Name;
				return msg;
			}

            public GoContextMenuStrip GetMenu(AutomationDesignerControl view)
            {
                if (view == null)
                    throw new ArgumentNullException("view");

                // The menu item is enabled only when the designer allows objects to be resized.
                bool designerEditEnabled = view.CanResizeObjects();

                GoContextMenuStrip menuStrip = new GoContextMenuStrip(view);

                // is key currently set upstream?
                if (mKeyFittingBlock.IsSetUpstream(mKeyRecord.CloneContextId))
                {
                    ToolStripMenuItem item = menuStrip.Add("Use Upstream Key", null);
                    item.Click += new EventHandler(UseUpstreamKey_Click);
                    item.Enabled = designerEditEnabled;
                }



                return menuStrip;
            }

			private void UseUpstreamKey_Click( object sender, EventArgs e )
			{
				// Drops the override so the upstream key applies and this row can be hidden again.
				mKeyFittingBlock.UseUpstreamKey( mKeyRecord.CloneContextId );
			}

			public void OnShow()
			{
			}
		}
		#endregion Nested KeyLabel class

		#region Nested KeyRecord class
		/// <summary>
		/// Per-row state; the chosen key lives in the label's EditValue, so KeyAttribute,
		/// SmartKeyAttribute and KeyType are derived from it on each read.
		/// </summary>
		private class KeyRecord
		{
			private readonly ArrayList mFittings = new ArrayList();
			private Northwoods.Go.GoImage mImage;
			private KeyLabel mLabel;
			/// <summary>
			/// Zero until LayoutKey first caches the label width.
			/// </summary>
			private float mLabelWidth = 0;
            private RaltaRix.Design.ComponentIdentity mCloneContextId;

			public Northwoods.Go.GoImage Image
			{
				get { return mImage; }
				set { mImage = value; }
			}

			public KeyLabel Label
			{
				get { return mLabel; }
				set { mLabel = value; }
			}

			public float LabelWidth
			{
				get { return mLabelWidth; }
				set { mLabelWidth = value; }
			}

            public RaltaRix.Design.ComponentIdentity CloneContextId
			{
				get { return mCloneContextId; }
				set { mCloneContextId = value; }
			}

			public ArrayList Fittings
			{
				get { return mFittings; }
			}

            public RaltaRix.Design.ProvidesKeyAttribute KeyAttribute
			{
                get { return Label.EditValue as RaltaRix.Design.ProvidesKeyAttribute; }
			}

            public RaltaRix.Design.ProvidesSmartKeyAttribute SmartKeyAttribute
			{
                get { return Label.EditValue as RaltaRix.Design.ProvidesSmartKeyAttribute; }
			}

			public CloneKeyType KeyType
			{
				get
				{
					// Anything that isn't a tokenized or smart key attribute, including a null
					// EditValue, counts as Normal.
					if( KeyAttribute is RaltaRix.Design.ProvidesTokenizedKeyAttribute )
						return CloneKeyType.Tokenized;
					else if( KeyAttribute is RaltaRix.Design.ProvidesSmartKeyAttribute )
						return CloneKeyType.Smart;
					else
						return CloneKeyType.Normal;
				}
			}

		}
		#endregion Nested KeyRecord class
	}
}

/*
 * Presents a Siebel list applet to adapter clients by forwarding queries and actions to
 * mVirtualInterface, which identifies the list by mObjectUri passed by ref. Cancelable events are
 * relayed lazily. The first handler added to an event makes one subscription to the matching
 * mVirtualInterface event and records it in SubscribedEvents, and removing the last handler undoes
 * that. When the virtual interface calls back, a private method wraps the arguments, fires them to
 * local handlers through FireEvent and returns their Cancel flag. Most members first read
 * ObjectWindow and, when it is null, return 0, an empty string or an empty list, or do nothing.
 * Cell actions click any overlay window first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Siebel;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Siebel.SiebelCommon
{
    /// <summary>
    /// The designer and its base designer interface are named as assembly-qualified strings, so the
    /// design assembly is resolved by name only when a designer host asks for it.
    /// </summary>
    [System.ComponentModel.Designer( "RaltaRix.Adapters.Siebel.Design.SiebelListDesigner,RaltaRix.Adapters.Siebel.Design",
        "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class SiebelListElement : SiebelObjectElement<IVirtualSiebelList>, ISiebelListElement, ISiebelListObjectWindowElement
	{
	#region Events

        #region Sorting Column
        /// <summary>
        /// Key under which SortingColumn handlers are stored, also used in SubscribedEvents to mark
        /// that the relay to mVirtualInterface is attached; being static, every list element shares
        /// the same key object.
        /// </summary>
        private static readonly object SortingColumnEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's SortingColumn callback, passing the column number and the
        /// ascending flag; handlers can set Cancel, and that result is handed back to the virtual
        /// interface.
        /// </summary>
        public event SiebelListColumnSortCancelEventHandler SortingColumn
        {
            add
            {
                // The handler is stored locally before the relay is attached, so it is already
                // registered by the time the relay can first call back.
                AddEventHandler( SortingColumnEvent, value );
                // Only the first local handler attaches the relay; later adds just join the local
                // list, so each sort raises every handler once rather than once per subscriber.
                if( !SubscribedEvents.Contains( SortingColumnEvent ) )
                {
                    mVirtualInterface.SortingColumn +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListColumnSortCancelEventHandler(
                        SortingColumnEventHandler );
                    // Recording the key here is what stops the next add from subscribing to
                    // mVirtualInterface a second time.
                    SubscribedEvents.Add( SortingColumnEvent );
                }
            }
            remove
            {
                // Removing locally first lets IsEventHandlerRegister report whether any handler is
                // left.
                RemoveEventHandler( SortingColumnEvent, value );
                // The relay is detached only when the last local handler is gone and
                // SubscribedEvents shows it was attached; removing a handler that was never added
                // leaves the relay in place while others remain.
                if( !IsEventHandlerRegister( SortingColumnEvent ) && SubscribedEvents.Contains( SortingColumnEvent ) )
                {
                    // While the container is being destroyed the virtual interface is not touched,
                    // but the SubscribedEvents entry is still cleared below, so a later add would
                    // attach the relay again.
                    if ( !mContainer.IsDestroying )
                    {
                        // A new delegate over the same method and target compares equal to the one
                        // added earlier, so -= removes that subscription.
                        mVirtualInterface.SortingColumn -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListColumnSortCancelEventHandler(
                            SortingColumnEventHandler );
                    }
                    SubscribedEvents.Remove( SortingColumnEvent );
                }
            }
        }
        /// <summary>
        /// Callback from the virtual interface; all local handlers receive the one args object, and
        /// the Cancel value left on it after FireEvent returns goes back as the result.
        /// </summary>
        private bool SortingColumnEventHandler( int col, bool ascending )
        {
            SiebelListColumnSortCancelEventArgs args = new SiebelListColumnSortCancelEventArgs( col, ascending );
            FireEvent( SortingColumnEvent, args );
            return args.Cancel;
        }
        #endregion
        #region ActiveRowChanging
        /// <summary>
        /// Key for ActiveRowChanging, used exactly as SortingColumnEvent is.
        /// </summary>
        private static readonly object ActiveRowChangingEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's ActiveRowChanging callback with its row number; handlers
        /// can set Cancel.
        /// </summary>
        public event SiebelListRowCancelEventHandler ActiveRowChanging
        {
            add
            {
                AddEventHandler( ActiveRowChangingEvent, value );
                // Same first-subscriber rule: one relay subscription however many local handlers
                // there are.
                if( !SubscribedEvents.Contains( ActiveRowChangingEvent ) )
                {
                    mVirtualInterface.ActiveRowChanging +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListRowCancelEventHandler(
                        ActiveRowChangingEventHandler );
                    SubscribedEvents.Add( ActiveRowChangingEvent );
                }
            }
            remove
            {
                RemoveEventHandler( ActiveRowChangingEvent, value );
                // Detaches only after the last handler goes, and only if the relay was attached.
                if( !IsEventHandlerRegister( ActiveRowChangingEvent ) && SubscribedEvents.Contains( ActiveRowChangingEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.ActiveRowChanging -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListRowCancelEventHandler(
                            ActiveRowChangingEventHandler );
                    }
                    SubscribedEvents.Remove( ActiveRowChangingEvent );
                }
            }
        }
        /// <summary>
        /// Wraps the row in SiebelListRowCancelEventArgs and returns the Cancel value left after
        /// local handlers run.
        /// </summary>
        private bool ActiveRowChangingEventHandler( int row )
        {
            SiebelListRowCancelEventArgs args = new SiebelListRowCancelEventArgs( row );
            FireEvent( ActiveRowChangingEvent, args );
            return args.Cancel;
        }
        #endregion
        #region ClickingCell
        /// <summary>
        /// Key for ClickingCell handlers and its SubscribedEvents entry.
        /// </summary>
        private static readonly object ClickingCellEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's ClickingCell callback with a row and a column; handlers
        /// can set Cancel.
        /// </summary>
        public event SiebelListCellCancelEventHandler ClickingCell
        {
            add
            {
                AddEventHandler( ClickingCellEvent, value );
                // One relay subscription per element, added with the first handler.
                if( !SubscribedEvents.Contains( ClickingCellEvent ) )
                {
                    mVirtualInterface.ClickingCell +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                        ClickingCellEventHandler );
                    SubscribedEvents.Add( ClickingCellEvent );
                }
            }
            remove
            {
                RemoveEventHandler( ClickingCellEvent, value );
                if( !IsEventHandlerRegister( ClickingCellEvent ) && SubscribedEvents.Contains( ClickingCellEvent ) )
                {
                    // Skipped during container destruction, as for the other events; the entry is
                    // still removed.
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.ClickingCell -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                            ClickingCellEventHandler );
                    }
                    SubscribedEvents.Remove( ClickingCellEvent );
                }
            }
        }
        /// <summary>
        /// Row and column go into SiebelListCellCancelEventArgs; the Cancel left on it is the
        /// return value.
        /// </summary>
        private bool ClickingCellEventHandler( int row, int col )
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs( row, col );
            FireEvent( ClickingCellEvent, args );
            return args.Cancel;
        }
        #endregion
        #region ClickingCellLink
        /// <summary>
        /// Own key, so ClickingCellLink handlers are kept apart from ClickingCell handlers although
        /// both use the same delegate and args types.
        /// </summary>
        private static readonly object ClickingCellLinkEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's ClickingCellLink callback with a row and a column;
        /// handlers can set Cancel.
        /// </summary>
        public event SiebelListCellCancelEventHandler ClickingCellLink
        {
            add
            {
                AddEventHandler( ClickingCellLinkEvent, value );
                // Attaches the relay only for the first handler.
                if( !SubscribedEvents.Contains( ClickingCellLinkEvent ) )
                {
                    mVirtualInterface.ClickingCellLink +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                        ClickingCellLinkEventHandler );
                    SubscribedEvents.Add( ClickingCellLinkEvent );
                }
            }
            remove
            {
                RemoveEventHandler( ClickingCellLinkEvent, value );
                if( !IsEventHandlerRegister( ClickingCellLinkEvent ) && SubscribedEvents.Contains( ClickingCellLinkEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.ClickingCellLink -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                            ClickingCellLinkEventHandler );
                    }
                    SubscribedEvents.Remove( ClickingCellLinkEvent );
                }
            }
        }
        /// <summary>
        /// Same wrapping as ClickingCellEventHandler, fired under the ClickingCellLink key.
        /// </summary>
        private bool ClickingCellLinkEventHandler( int row, int col )
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs( row, col );
            FireEvent( ClickingCellLinkEvent, args );
            return args.Cancel;
        }
        #endregion
        #region CellControlFocusing
        /// <summary>
        /// Key for CellControlFocusing handlers.
        /// </summary>
        private static readonly object CellControlFocusingEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's CellControlFocusing callback with a row and a column;
        /// handlers can set Cancel.
        /// </summary>
        public event SiebelListCellCancelEventHandler CellControlFocusing
        {
            add
            {
                AddEventHandler( CellControlFocusingEvent, value );
                // Attaches the relay only for the first handler.
                if( !SubscribedEvents.Contains( CellControlFocusingEvent ) )
                {
                    mVirtualInterface.CellControlFocusing +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                        CellControlFocusingEventHandler );
                    SubscribedEvents.Add( CellControlFocusingEvent );
                }
            }
            remove
            {
                RemoveEventHandler( CellControlFocusingEvent, value );
                if( !IsEventHandlerRegister( CellControlFocusingEvent ) && SubscribedEvents.Contains( CellControlFocusingEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.CellControlFocusing -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                            CellControlFocusingEventHandler );
                    }
                    SubscribedEvents.Remove( CellControlFocusingEvent );
                }
            }
        }
        /// <summary>
        /// Wraps row and column, fires to local handlers and returns their Cancel value.
        /// </summary>
        private bool CellControlFocusingEventHandler( int row, int col )
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs( row, col );
            FireEvent( CellControlFocusingEvent, args );
            return args.Cancel;
        }
        #endregion
        #region CellControlLosingFocus
        /// <summary>
        /// Key for CellControlLosingFocus handlers.
        /// </summary>
        private static readonly object CellControlLosingFocusEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's CellControlLosingFocus callback with a row and a column;
        /// handlers can set Cancel.
        /// </summary>
        public event SiebelListCellCancelEventHandler CellControlLosingFocus
        {
            add
            {
                AddEventHandler( CellControlLosingFocusEvent, value );
                // Attaches the relay only for the first handler.
                if( !SubscribedEvents.Contains( CellControlLosingFocusEvent ) )
                {
                    mVirtualInterface.CellControlLosingFocus +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                        CellControlLosingFocusEventHandler );
                    SubscribedEvents.Add( CellControlLosingFocusEvent );
                }
            }
            remove
            {
                RemoveEventHandler( CellControlLosingFocusEvent, value );
                if( !IsEventHandlerRegister( CellControlLosingFocusEvent ) && SubscribedEvents.Contains( CellControlLosingFocusEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.CellControlLosingFocus -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                            CellControlLosingFocusEventHandler );
                    }
                    SubscribedEvents.Remove( CellControlLosingFocusEvent );
                }
            }
        }
        /// <summary>
        /// Wraps row and column, fires to local handlers and returns their Cancel value.
        /// </summary>
        private bool CellControlLosingFocusEventHandler( int row, int col )
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs( row, col );
            FireEvent( CellControlLosingFocusEvent, args );
            return args.Cancel;
        }
        #endregion
        #region CellControlDisplayingPopup
        /// <summary>
        /// Key for CellControlDisplayingPopup handlers.
        /// </summary>
        private static readonly object CellControlDisplayingPopupEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's CellControlDisplayingPopup callback with a row and a
        /// column; handlers can set Cancel.
        /// </summary>
        public event SiebelListCellCancelEventHandler CellControlDisplayingPopup
        {
            add
            {
                AddEventHandler( CellControlDisplayingPopupEvent, value );
                // Attaches the relay only for the first handler.
                if( !SubscribedEvents.Contains( CellControlDisplayingPopupEvent ) )
                {
                    mVirtualInterface.CellControlDisplayingPopup +=
                        new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                        CellControlDisplayingPopupEventHandler );
                    SubscribedEvents.Add( CellControlDisplayingPopupEvent );
                }
            }
            remove
            {
                RemoveEventHandler( CellControlDisplayingPopupEvent, value );
                if( !IsEventHandlerRegister( CellControlDisplayingPopupEvent ) && SubscribedEvents.Contains( CellControlDisplayingPopupEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.CellControlDisplayingPopup -=
                            new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelListCellCancelEventHandler(
                            CellControlDisplayingPopupEventHandler );
                    }
                    SubscribedEvents.Remove( CellControlDisplayingPopupEvent );
                }
            }
        }
        /// <summary>
        /// Wraps row and column, fires to local handlers and returns their Cancel value.
        /// </summary>
        private bool CellControlDisplayingPopupEventHandler( int row, int col )
        {
            SiebelListCellCancelEventArgs args = new SiebelListCellCancelEventArgs( row, col );
            FireEvent( CellControlDisplayingPopupEvent, args );
            return args.Cancel;
        }
        #endregion

        #region BeforeLineUp
        /// <summary>
        /// Key for BeforeLineUp; the line and page events below carry no data, so they use the
        /// plain CancelEventArgs.
        /// </summary>
        private static readonly object BeforeLineUpEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's BeforeLineUp callback; handlers can only set Cancel.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeLineUp
        {
            add
            {
                AddEventHandler( BeforeLineUpEvent, value );
                if( !SubscribedEvents.Contains( BeforeLineUpEvent ) )
                {
                    // VirtualEventDelegate takes no arguments and returns a bool, which is the
                    // shape of BeforeLineUpEventHandler.
                    mVirtualInterface.BeforeLineUp += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeLineUpEventHandler );
                    SubscribedEvents.Add( BeforeLineUpEvent );
                }
            }
            remove
            {
                RemoveEventHandler( BeforeLineUpEvent, value );
                if( !IsEventHandlerRegister( BeforeLineUpEvent ) && SubscribedEvents.Contains( BeforeLineUpEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.BeforeLineUp -=
                            new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeLineUpEventHandler );
                    }
                    SubscribedEvents.Remove( BeforeLineUpEvent );
                }
            }
        }
        /// <summary>
        /// A fresh CancelEventArgs starts with Cancel false, so with no handler setting it the
        /// virtual interface receives false.
        /// </summary>
        private bool BeforeLineUpEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent( BeforeLineUpEvent, args );
            return args.Cancel;
        }
        #endregion
        #region BeforeLineDown
        /// <summary>
        /// Key for BeforeLineDown handlers.
        /// </summary>
        private static readonly object BeforeLineDownEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's BeforeLineDown callback; handlers can set Cancel.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeLineDown
        {
            add
            {
                AddEventHandler( BeforeLineDownEvent, value );
                if( !SubscribedEvents.Contains( BeforeLineDownEvent ) )
                {
                    mVirtualInterface.BeforeLineDown += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeLineDownEventHandler );

                    SubscribedEvents.Add( BeforeLineDownEvent );
                }
            }
            remove
            {
                RemoveEventHandler( BeforeLineDownEvent, value );
                if( !IsEventHandlerRegister( BeforeLineDownEvent ) && SubscribedEvents.Contains( BeforeLineDownEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.BeforeLineDown -=
                            new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeLineDownEventHandler );
                    }

                    SubscribedEvents.Remove( BeforeLineDownEvent );
                }
            }
        }
        /// <summary>
        /// Fresh args per call; returns whatever Cancel handlers left on it.
        /// </summary>
        private bool BeforeLineDownEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent( BeforeLineDownEvent, args );
            return args.Cancel;
        }
        #endregion
        #region BeforePageDown
        /// <summary>
        /// Key for BeforePageDown handlers.
        /// </summary>
        private static readonly object BeforePageDownEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's BeforePageDown callback; handlers can set Cancel.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforePageDown
        {
            add
            {
                AddEventHandler( BeforePageDownEvent, value );
                if( !SubscribedEvents.Contains( BeforePageDownEvent ) )
                {
                    mVirtualInterface.BeforePageDown += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforePageDownEventHandler );

                    SubscribedEvents.Add( BeforePageDownEvent );
                }
            }
            remove
            {
                RemoveEventHandler( BeforePageDownEvent, value );
                if( !IsEventHandlerRegister( BeforePageDownEvent ) && SubscribedEvents.Contains( BeforePageDownEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.BeforePageDown -=
                            new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforePageDownEventHandler );
                    }
                    SubscribedEvents.Remove( BeforePageDownEvent );
                }
            }
        }
        /// <summary>
        /// Fresh args per call; returns whatever Cancel handlers left on it.
        /// </summary>
        private bool BeforePageDownEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent( BeforePageDownEvent, args );
            return args.Cancel;
        }
        #endregion
        #region BeforePageUp
        /// <summary>
        /// Key for BeforePageUp handlers.
        /// </summary>
        private static readonly object BeforePageUpEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's BeforePageUp callback; handlers can set Cancel.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforePageUp
        {
            add
            {
                AddEventHandler( BeforePageUpEvent, value );
                if( !SubscribedEvents.Contains( BeforePageUpEvent ) )
                {
                    mVirtualInterface.BeforePageUp += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforePageUpEventHandler );

                    SubscribedEvents.Add( BeforePageUpEvent );
                }
            }
            remove
            {
                RemoveEventHandler( BeforePageUpEvent, value );
                if( !IsEventHandlerRegister( BeforePageUpEvent ) && SubscribedEvents.Contains( BeforePageUpEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.BeforePageUp -=
                            new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforePageUpEventHandler );
                    }
                    SubscribedEvents.Remove( BeforePageUpEvent );
                }
            }
        }
        /// <summary>
        /// Fresh args per call; returns whatever Cancel handlers left on it.
        /// </summary>
        private bool BeforePageUpEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent( BeforePageUpEvent, args );
            return args.Cancel;
        }
        #endregion

        #region OnObjectWindowFound
        /// <summary>
        /// Key for ObjectWindowFoundList handlers in the Events list.
        /// </summary>
        private static readonly object OnObjectWindowFoundEvent = new object();
        /// <summary>
        /// Handlers go straight into Events, with none of the SubscribedEvents bookkeeping; adding
        /// one subscribes nothing on mVirtualInterface.
        /// </summary>
        public event EventHandler ObjectWindowFoundList
        {
            add
            {
                Events.AddHandler( OnObjectWindowFoundEvent, value );
            }
            remove
            {
                Events.RemoveHandler( OnObjectWindowFoundEvent, value );
            }
        }
        #endregion

        #region BeforeFirstLine
        /// <summary>
        /// Key for BeforeFirstLine handlers.
        /// </summary>
        private static readonly object BeforeFirstLineEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's BeforeFirstLine callback; handlers can set Cancel.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeFirstLine
        {
            add
            {
                AddEventHandler( BeforeFirstLineEvent, value );
                if( !SubscribedEvents.Contains( BeforeFirstLineEvent ) )
                {
                    mVirtualInterface.BeforeFirstLine += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeFirstLineEventHandler );
                    SubscribedEvents.Add( BeforeFirstLineEvent );
                }
            }
            remove
            {
                RemoveEventHandler( BeforeFirstLineEvent, value );
                if( !IsEventHandlerRegister( BeforeFirstLineEvent ) && SubscribedEvents.Contains( BeforeFirstLineEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.BeforeFirstLine -=
                            new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeFirstLineEventHandler );
                    }
                    SubscribedEvents.Remove( BeforeFirstLineEvent );
                }
            }
        }
        /// <summary>
        /// Fresh args per call; returns whatever Cancel handlers left on it.
        /// </summary>
        private bool BeforeFirstLineEventHandler( )
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent( BeforeFirstLineEvent, args );
            return args.Cancel;
        }
        #endregion

        #region BeforeLastLine
        /// <summary>
        /// Key for BeforeLastLine handlers.
        /// </summary>
        private static readonly object BeforeLastLineEvent = new Object();
        /// <summary>
        /// Relays the virtual interface's BeforeLastLine callback; handlers can set Cancel.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler BeforeLastLine
        {
            add
            {
                AddEventHandler( BeforeLastLineEvent, value );
                if( !SubscribedEvents.Contains( BeforeLastLineEvent ) )
                {
                    mVirtualInterface.BeforeLastLine += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeLastLineEventHandler );
                    SubscribedEvents.Add( BeforeLastLineEvent );
                }
            }
            remove
            {
                RemoveEventHandler( BeforeLastLineEvent, value );
                if( !IsEventHandlerRegister( BeforeLastLineEvent ) && SubscribedEvents.Contains( BeforeLastLineEvent ) )
                {
                    if ( !mContainer.IsDestroying )
                    {
                        mVirtualInterface.BeforeLastLine -=
                            new RaltaRix.Virtual.Interfaces.VirtualEventDelegate( BeforeLastLineEventHandler );
                    }
                    SubscribedEvents.Remove( BeforeLastLineEvent );
                }
            }
        }
        /// <summary>
        /// Fresh args per call; returns whatever Cancel handlers left on it.
        /// </summary>
        private bool BeforeLastLineEventHandler( )
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent( BeforeLastLineEvent, args );
            return args.Cancel;
        }
        #endregion

    #endregion  

        #region implementation of abstract properties

        #region ActiveRow
        /// <summary>
        /// With no object window the getter returns 0, which a caller cannot tell apart from a real
        /// row 0, and the setter drops the value without error.
        /// </summary>
        public int ActiveRow
        {
            get
            {
                // start with object window
                IWindow objectWindow = ObjectWindow;
                if ( objectWindow != null )
                {
                    // mObjectUri is passed by ref, so the virtual interface may replace the URI
                    // this element keeps; every member below shares that field.
                    return mVirtualInterface.GetActiveRow( ref mObjectUri);
                }
                return 0;
            }
            set
            {
                // start with object window
                IWindow objectWindow = ObjectWindow;
                if ( objectWindow != null )
                {
                    // Nothing is checked here about the range of value; it goes to the virtual
                    // interface as given.
                    mVirtualInterface.SetActiveRow( ref mObjectUri, value );
                }
            }
        }
        #endregion

        #region AppletName
        /// <summary>
        /// Cache for AppletName; null means it has not been fetched yet.
        /// </summary>
        private string mAppletName = null;
        public string AppletName
        {
            get
            {
                // start with object window
                if ( mAppletName == null )
                {
                    // Unlike the other members, this looks the window up with
                    // FindObjectWindow(true) instead of reading the ObjectWindow property.
                    IWindow objectWindow = FindObjectWindow( true );
                    if ( objectWindow != null )
                    {
                        // Once a non-null name is stored it is returned from then on; while no
                        // window is found, or the lookup gives null, each read tries again.
                        mAppletName = mVirtualInterface.GetAppletName( ref mObjectUri );
                    }
                }
                
                // Returns null, not an empty string, when nothing could be fetched.
                return mAppletName;
            }
        }
        #endregion

        #region DisplayRows
        /// <summary>
        /// Number of rows shown; 0 when there is no object window.
        /// </summary>
        public int DisplayRows
        {
            get
            {
                // start with object window
                IWindow objectWindow = ObjectWindow;
                if ( objectWindow != null )
                {
                    return mVirtualInterface.GetDisplayRows( ref mObjectUri);
                }
                return 0;
            }
        }
        #endregion

        #region Rows
        /// <summary>
        /// Total row count from the virtual interface; 0 when there is no object window, the same
        /// as an empty list.
        /// </summary>
        public int Rows
        {
            get
            {
                // start with object window
                IWindow objectWindow = ObjectWindow;
                if ( objectWindow != null )
                {
                    return mVirtualInterface.GetRows(ref mObjectUri );
                }
                return 0;
            }
        }
        #endregion

        #region Columns
        /// <summary>
        /// Column count; 0 when there is no object window.
        /// </summary>
        public int Columns
        {
            get
            {
                // start with object window
                IWindow objectWindow = ObjectWindow;
                if ( objectWindow != null )
                {
                    return mVirtualInterface.GetColumns(ref mObjectUri );
                }
                return 0;
            }
        }
        #endregion

        #region GetHeading
        /// <summary>
        /// With no object window this returns an empty string, the same as a blank heading.
        /// </summary>
        public string GetHeading( int column )
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                return mVirtualInterface.GetHeading( ref mObjectUri, column );
            }
            return string.Empty;
        }
        #endregion

        #region GetHeadings
        /// <summary>
        /// Returns a new list each call, so callers may change it without affecting the element.
        /// </summary>
        public List<string> GetHeadings()
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                string[] headings = mVirtualInterface.GetHeadings( ref mObjectUri );
                // The List constructor copies the array, so later changes to the list do not reach
                // the array from the virtual interface.
                return new List<string>( headings );
            }
            // An empty list, never null, when there is no object window.
            return new List<string>();
        }
        #endregion

        #region GetColumnFromHeading
        /// <summary>
        /// Returns a 1-based column number, or 0 when no heading matches.
        /// </summary>
        public int GetColumnFromHeading( string columnHeading )
        {
            // Goes through GetHeadings, so with no object window the list is empty and the result
            // is 0.
            List<String> headings = this.GetHeadings();
            int colNum = 0;
            for( int i = 0; i < headings.Count; i++ )
            {
                // String == is an ordinal, case-sensitive match, so "status" does not match
                // "Status".
                if( headings[ i ] == columnHeading )
                {
                    // There is no break, so with duplicate headings the last one wins: for Name,
                    // Status, Name a search for Name sets 1, then 3, and returns 3; a search for
                    // Owner leaves 0.
                    colNum =  i + 1;
                }
            }
            return colNum;
        }
        #endregion

        #region GetSelectedRows
        /// <summary>
        /// Returns a copied list of row numbers, empty when there is no object window.
        /// </summary>
        public List<int> GetSelectedRows()
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                int[] selectedRows = mVirtualInterface.GetSelectedRows( ref mObjectUri );
                return new List<int>( selectedRows );
            }
            return new List<int>();
        }
        #endregion

        #region SetSelectedRows
        /// <summary>
        /// Sets the list of selected rows for this list.
        /// </summary>
        public void SetSelectedRows( List<int> rows )
        {
            // A null list leaves the selection as it is; an empty list is passed through as an
            // empty array.
            if ( rows == null )
            {
                return;
            }

            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                // ToArray takes a copy, so changes to rows after this call do not reach the
                // virtual interface.
                mVirtualInterface.SetSelectedRows( ref mObjectUri, rows.ToArray() );
            }
        }
        #endregion

        #region GetCellValue
        /// <summary>
        /// Display value of a cell; an empty string when there is no object window, the same as an
        /// empty cell.
        /// </summary>
        public string GetCellValue( int row, int column)
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                return mVirtualInterface.GetCellValue( ref mObjectUri, row, column);
            }
            return string.Empty;
        }
        #endregion

        #region GetCellEditValue
        /// <summary>
        /// Same fallback as GetCellValue; it differs only in asking the virtual interface for the
        /// edit value.
        /// </summary>
        public string GetCellEditValue( int row, int column)
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                return mVirtualInterface.GetCellEditValue( ref mObjectUri, row, column);
            }
            return string.Empty;
        }
        #endregion

        #region SetActiveCell
        /// <summary>
        /// Clicks any overlay before setting the active cell.
        /// </summary>
        public void SetActiveCell( int row, int column)
        {
            // The overlay click runs even when ObjectWindow is null, and being synchronous it
            // finishes before the cell is set.
            IWindow overlayWindow = FindOverlayWindow();
            if ( overlayWindow != null )
            {
                overlayWindow.PerformSynchronousClick();
            }

            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                mVirtualInterface.SetActiveCell( ref mObjectUri, row, column);
            }
        }
        #endregion

        #region SetCellValue
        /// <summary>
        /// With no object window the value is dropped without error.
        /// </summary>
        public void SetCellValue( int row, int column, string value)
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                mVirtualInterface.SetCellValue( ref mObjectUri, row, column, value);
            }
        }
        #endregion

        #region LineUp
        /// <summary>
        /// No-op when there is no object window.
        /// </summary>
        public void LineUp()
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                mVirtualInterface.LineUp( ref mObjectUri);
            }
        }
        #endregion

        #region LineDown
        /// <summary>
        /// No-op when there is no object window.
        /// </summary>
        public void LineDown()
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                mVirtualInterface.LineDown( ref mObjectUri);
            }
        }
        #endregion

        #region PageUp
        /// <summary>
        /// No-op when there is no object window.
        /// </summary>
        public void PageUp()
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                mVirtualInterface.PageUp( ref mObjectUri);
            }
        }
        #endregion

        #region PageDown
        /// <summary>
        /// No-op when there is no object window.
        /// </summary>
        public void PageDown()
        {
            // start with object window
            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                mVirtualInterface.PageDown( ref mObjectUri);
            }
        }
        #endregion

        #region Cell CellShowPopup
        /// <summary>
        /// Asks the virtual interface to show the popup of a cell after any overlay is cleared.
        /// </summary>
        public void CellShowPopup(int row, int column)
        {            
            // always need to click once to clear any overlays
            IWindow overlayWindow = FindOverlayWindow();
            if ( overlayWindow != null )
            {
                // Synchronous, so the overlay click is done before the popup request is sent.
                overlayWindow.PerformSynchronousClick();
            }

            IWindow objectWindow = ObjectWindow;
            if ( objectWindow != null )
            {
                mVirtualInterface.CellShowPopup( ref mObjectUri, row, column);
            }
        }
        #endregion

        #region CellLinkPerformClick
        /// <summary>
        /// Unlike the other cell actions, this uses PerformClick on the overlay and does not check
        /// ObjectWindow.
        /// </summary>
        public void CellLinkPerformClick(int row, int column)
        {
            IWindow overlayWindow = FindOverlayWindow();
            if ( overlayWindow != null )
            {
                // PerformClick here, where the other cell actions use PerformSynchronousClick.
                overlayWindow.PerformClick();
            }

            // Forwarded even when there is no object window.
            mVirtualInterface.CellLinkPerformClick( ref mObjectUri, row, column);
        }
        #endregion

        #endregion

        /// <summary>
        /// Performs a click on the expand/collapse button in the cell
        /// </summary>
        public void CellExpandCollapseRow(int row, int column)
        {
            // Expand and collapse are the same cell click; there is no separate call to the
            // virtual interface.
            CellPerformClick(row, column);
        }

        /// <summary>
        /// Performs a click in the cell
        /// </summary>
        public void CellPerformClick(int row, int column)
        {
            // Any overlay is clicked synchronously before the cell click is sent.
            IWindow overlayWindow = FindOverlayWindow();
            if (overlayWindow != null)
            {
                overlayWindow.PerformSynchronousClick();
            }

            // start with object window
            IWindow objectWindow = ObjectWindow;
            if (objectWindow != null)
            {
                // Only sent when an object window exists; otherwise only the overlay click, if
                // any, has happened.
                mVirtualInterface.CellPerformClick(ref mObjectUri, row, column);
            }
        }


        /// <summary>
        /// Required override; this element has no per-control setup.
        /// </summary>
        public override void InitializeDynamicMembers(IControl control)
        {
            // nothing to do
        }

	}
}

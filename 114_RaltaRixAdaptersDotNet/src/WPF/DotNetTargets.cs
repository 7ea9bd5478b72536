using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Resources;

using RaltaRix.Design;
using Microsoft.Win32;
using Torrovio.Remoting;
using RaltaRix.Reflection;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.DotNet;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.DotNet.WPF
{
    /// <summary>
    /// .NET <see cref="System.Windows.Controls.ToolBar"/>.
    /// </summary>
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.ToolBarDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class ToolBar : VirtualToolBar, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.ToolBar"/> object.
        /// </summary>
        protected IWPFToolBar mWPFControl = null;

        /// <see cref="Virtual.VirtualTargets.VirtualControl.Initialize(Torrovio.Remoting.IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFToolBar)VirtualControl.GetIVirtualControl( virtualControls );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        /// 
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }
    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Media.Visual"/>.
    /// </summary>
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.VisualDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class Visual : VirtualPanel, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Media.Visual"/> object.
        /// </summary>
        protected IWPFVisual mWPFControl = null;

        /// <see cref="VirtualControl.Initialize(IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFVisual)VirtualControl.GetIVirtualControl( virtualControls );
            VirtualControlUserModifiedHelper.WatchForModification( this );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }

            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }
    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Controls.TabControl"/>.
    /// </summary>
    /// 
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.TabControlDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class TabControl : VirtualTabStrip, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.TabControl"/> object.
        /// </summary>
        protected IWPFTabControl mWPFControl = null;

        /// <see cref="Virtual.VirtualTargets.VirtualControl.Initialize(Torrovio.Remoting.IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFTabControl)VirtualControl.GetIVirtualControl( virtualControls );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }

    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Controls.TextBlock"/>.
    /// </summary>
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.LabelDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class TextBlock : VirtualLabel, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.TextBlock"/> object.
        /// </summary>
        protected IWPFLabel mWPFControl = null;

        /// <see cref="Virtual.VirtualTargets.VirtualControl.Initialize(Torrovio.Remoting.IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFLabel)VirtualControl.GetIVirtualControl( virtualControls );
            VirtualControlUserModifiedHelper.WatchForModification( this );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }

    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Controls.TextBox"/>.
    /// </summary>
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.TextBoxDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class TextBox : VirtualTextBox, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.TextBox"/> object.
        /// </summary>
        protected IWPFTextBox mWPFControl = null;

        /// <see cref="Virtual.VirtualTargets.VirtualControl.Initialize(Torrovio.Remoting.IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFTextBox)VirtualControl.GetIVirtualControl( virtualControls );
            VirtualControlUserModifiedHelper.WatchForModification( this );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }

    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Controls.TreeView"/>.
    /// </summary>
    /// 
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.TreeViewDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class TreeView : VirtualTreeView, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.TreeView"/> object.
        /// </summary>
        protected IWPFTreeView mWPFControl = null;

        /// <see cref="VirtualControl.Initialize(IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFTreeView)VirtualControl.GetIVirtualControl( virtualControls );
            VirtualControlUserModifiedHelper.WatchForModification( this );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }

    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Controls.RadioButton"/>.
    /// </summary>
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.RadioButtonDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class RadioButton : VirtualRadioButton, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.RadioButton"/> object.
        /// </summary>
        protected IWPFRadioButton mWPFControl = null;

        /// <see cref="Virtual.VirtualTargets.VirtualControl.Initialize(Torrovio.Remoting.IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFRadioButton)VirtualControl.GetIVirtualControl( virtualControls );
            VirtualControlUserModifiedHelper.WatchForModification( this );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }

    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Controls.RichTextBox"/>.
    /// </summary>
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.RichTextBoxDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class RichTextBox : VirtualRichTextBox, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.RichTextBox"/> object.
        /// </summary>
        protected IWPFRichTextBox mWPFControl = null;

        /// <see cref="Virtual.VirtualTargets.VirtualControl.Initialize(Torrovio.Remoting.IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFRichTextBox)VirtualControl.GetIVirtualControl( virtualControls );
            VirtualControlUserModifiedHelper.WatchForModification( this );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }

    } //class

    /// <summary>
    /// .NET <see cref="System.Windows.Controls.Menu"/>.
    /// </summary>
    /// 
    [Designer( "RaltaRix.Adapters.DotNet.WPF.Design.MenuDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
    public class Menu : VirtualMenuBar, IVisualTarget
    {
        /// <summary>
        /// .NET <see cref="System.Windows.Controls.Menu"/> object.
        /// </summary>
        protected IWPFMenu mWPFControl = null;

        /// <see cref="Virtual.VirtualTargets.VirtualControl.Initialize(Torrovio.Remoting.IpcUri, object[], IVirtualControlContainer)"/>
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container )
        {
            base.Initialize( uri, virtualControls, container );
            mWPFControl = (IWPFMenu)VirtualControl.GetIVirtualControl( virtualControls );
        }

        /// <summary>
        ///  Get/Set the bounds of the control in WPF resolution Units.
        /// </summary>
        [Description( "Control Bounds in WPF DPI Units" )]
        [ReadOnly( true )]
        public Rectangle WPFUnitBounds
        {
            get
            {
                return mWPFControl.GetWPFUnitsBounds( ref mObjectId );
            }
            set
            {
                mWPFControl.SetWPFUnitsBounds( ref mObjectId, ref value );
            }
        }

    } //class

} //namespace

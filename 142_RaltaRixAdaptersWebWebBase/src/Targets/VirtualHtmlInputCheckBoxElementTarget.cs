/*
 * Exposes an HTML checkbox input through the checkbox target contract. It maps the inherited
 * Checked flag to a two-state CheckState and stores event handlers under per-class keys.
 */
using System;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using Torrovio.Remoting;
using System.ComponentModel.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Web.Interfaces;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    [System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.CheckBox), "CheckBox.bmp")]
    public class VirtualHtmlInputCheckBoxElementTarget : VirtualHtmlInputElementTarget, ICheckBoxTarget
    {
        public override string VirtualClassName
        {
            get { return "HTMLInputCheckBoxElement"; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool AutoCheck
        {
            // Always false: the target never toggles itself on click, and ThreeState below is
            // likewise fixed at false.
            get { return false; }
        }

        [System.ComponentModel.Browsable(false)]
        public CheckState CheckState
        {
            get { return Checked == true ? CheckState.Checked : CheckState.Unchecked; }
            // Only CheckState.Checked sets Checked to true; Unchecked and Indeterminate both clear
            // it.
            set { Checked = value == CheckState.Checked; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool ThreeState
        {
            get { return false; }
        }

        public event System.EventHandler CheckedChanged
        {
            add
            {
                // Handlers are stored through AddEventHandler under the static key, so add and
                // remove must name the same key to pair up.
                AddEventHandler(CheckedChangedEvent, value);
            }

            remove
            {
                RemoveEventHandler(CheckedChangedEvent, value);
            }
        }

        public event System.EventHandler CheckStateChanged
        {
            add
            {
                AddEventHandler(CheckStateChangedEvent, value);
            }

            remove
            {
                RemoveEventHandler(CheckStateChangedEvent, value);
            }
        }

        /// <summary>
        /// These keys compare by reference only and are shared by all instances of this class.
        /// </summary>
        protected static readonly object CheckedChangedEvent = new object();
        protected static readonly object CheckStateChangedEvent = new object();
    }
}

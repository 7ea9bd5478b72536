using System;
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Virtual.VerbModele;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using System.Windows.Automation;
using RaltaRix.Adapters.Windows.VerbModele;
using RaltaRix.Adapters.Windows.Types;
using RaltaRix.Adapters.Windows.Actions.Events;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Virtual.Interfaces.Window;
using RaltaRix.Diagnostics;
using System.ComponentModel.Design;
using RaltaRix.Utils;
using RaltaRix.Persistence.Tree;
using RaltaRix.Licensing;
using RaltaRix.Reflection;
using RaltaRix.Adapters.DotNet.Interfaces;
using Microsoft.Win32;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Security;
using System.Windows.Forms;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.DotNet.WindowsForms
{
    /// <summary>
    /// Represents a .NET form.
    /// </summary>
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class DotNetFormTarget : Virtual.VirtualControlContainer
    {
        /// <param name="sender">The <see cref="Object"/>.</param>
        /// <param name="e">The <see cref="EventArgs"/> containing event data.</param>
        protected override void OnMatch(object sender, EventArgs e)
        {
            // Remember this value, it will be cleared in OnMatch.
            Boolean matchOnIdle = MatchOnIdle;

            // Handle any matching in our base class
            base.OnMatch(sender, e);

            // When we attempted to match this target by idle, we will not know
            // about any read-only properties that are populated during Match
            // because Match will have not been called.  Therefore, we will
            // keep this target attempting to match by idle until it does.
            if (matchOnIdle && !MatchAttempted)
            {
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, null, String.Format("DotNetFormTarget[{0}].OnMatch(): Matching was not attempted for this Form, reset MatchOnIdle to 'true'", this));
                MatchOnIdle = true;
            }
        } //OnMatch
    } //Class   
}//Namespace

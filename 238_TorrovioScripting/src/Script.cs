/*
 * Defines a component that can be placed on a design surface, with its designer, toolbox bitmap
 * and a toolbox filter that requires the "RaltaRix.Automation.Automator" filter string. Its only
 * owned resource is the child container in components, which Dispose releases.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Scripting
{
    [ToolboxBitmap(typeof(Script), "Script.ico")]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [Designer("Torrovio.Scripting.Design.ScriptDesigner, Torrovio.Scripting.Design")]
    [DesignerCategory("Code")]
    [Scope(ConnectableScope.Local, true)]
    [DynamicMembers]
    [ExcludeFromCodeCoverage]
    public class Script : System.ComponentModel.Component, IScriptComponent
    {    
        private System.ComponentModel.Container components;

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent before the component
        /// joins the given container.
        /// </summary>
        public Script(IContainer container) : this()
        {            
            container.Add(this);      
        }
        public Script()
        {
            InitializeComponent();
        }
       
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent assigns nothing, so components stays null and the check keeps
            // Dispose from throwing.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        private void InitializeComponent()
        {
        }
        #endregion

    }
}

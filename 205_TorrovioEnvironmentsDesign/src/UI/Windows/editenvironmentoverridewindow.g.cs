#pragma warning disable 1591

namespace Torrovio.Environments.Design.UI.Windows {
    using System;
    
    
    /// <summary>
    /// EditEnvironmentOverrideWindow
    /// </summary>
    [global::Torrovio.RaltaRix.ServiceAttribute(typeof(global::Torrovio.Environments.Design.UI.Windows.EditEnvironmentOverrideWindow), global::Torrovio.RaltaRix.ServiceType.Regular, global::Torrovio.RaltaRix.SupportedContainers.RaltaRix)]
    public class EditEnvironmentOverrideWindow : global::Torrovio.Core.UI.Controls.TorrovioWindow, global::System.Windows.Markup.IComponentConnector {

        private bool _contentLoaded;

        public EditEnvironmentOverrideWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.11.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/Torrovio.Environments.Design;component/ui/windows/editenvironmentoverridewindow.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\ui\windows\editenvironmentoverridewindow.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.11.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

#pragma warning disable 1591

namespace Torrovio.Environments.Design.UI.Views {
    
    
    /// <summary>
    /// EnvironmentOverridesControl
    /// </summary>
    [global::Torrovio.RaltaRix.ServiceAttribute(typeof(Torrovio.Environments.Design.Services.IEnvironmentOverridesControl)
    , global::Torrovio.RaltaRix.ServiceType.Regular, global::Torrovio.RaltaRix.SupportedContainers.RaltaRix)]
    public class EnvironmentOverridesControl : global::Torrovio.Core.UI.Controls.TorrovioFocusableUserControl, global::Torrovio.Environments.Design.Services.IEnvironmentOverridesControl, global::System.Windows.Markup.IComponentConnector {
        
        
        #line 1 "..\..\..\..\..\ui\views\environmentoverridescontrol.xaml"
        internal global::Torrovio.Environments.Design.UI.Views.EnvironmentOverridesControl environmentOverridesControl;
        
        #line default
        #line hidden

        private bool _contentLoaded;

        public EnvironmentOverridesControl() {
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
            global::System.Uri resourceLocater = new global::System.Uri("/Torrovio.Environments.Design;component/ui/views/environmentoverridescontrol.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\ui\views\environmentoverridescontrol.xaml"
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.11.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.environmentOverridesControl = ((Torrovio.Environments.Design.UI.Views.EnvironmentOverridesControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

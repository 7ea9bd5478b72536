#pragma warning disable 1591

namespace Torrovio.Environments.Design.UI.Views {
    
    
    /// <summary>
    /// EnvironmentOverridesView
    /// </summary>
    [global::Torrovio.Core.DesignerViewAttribute(60u, ".pOverrides", global::Torrovio.Core.KnownFileType.EnvironmentOverrides, XmlDesignerFile = false, DragDropSupport = global::Torrovio.Core.DragDropSupport.None, SupportsFindUsages = false)]
    [global::Torrovio.RaltaRix.ServiceAttribute(typeof(global::Torrovio.Environments.Design.UI.Views.EnvironmentOverridesView)
    , global::Torrovio.RaltaRix.ServiceType.Regular, global::Torrovio.RaltaRix.SupportedContainers.RaltaRix)]
    public class EnvironmentOverridesView : global::Torrovio.Core.UI.Controls.TorrovioUserControl, global::System.Windows.Markup.IComponentConnector {

        private bool _contentLoaded;

        public EnvironmentOverridesView() {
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
            global::System.Uri resourceLocater = new global::System.Uri("/Torrovio.Environments.Design;component/ui/views/environmentoverridesview.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\ui\views\environmentoverridesview.xaml"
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

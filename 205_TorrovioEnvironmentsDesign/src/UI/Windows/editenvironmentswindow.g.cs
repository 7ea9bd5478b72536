#pragma warning disable 1591

namespace Torrovio.Environments.Design.UI.Windows {
    
    
    /// <summary>
    /// EditEnvironmentsWindow
    /// </summary>
    [global::Torrovio.RaltaRix.ServiceAttribute(typeof(global::Torrovio.Environments.Design.UI.Windows.EditEnvironmentsWindow), global::Torrovio.RaltaRix.ServiceType.Regular, global::Torrovio.RaltaRix.SupportedContainers.RaltaRix)]
    public class EditEnvironmentsWindow : global::Torrovio.Core.UI.Controls.TorrovioWindow, global::System.Windows.Markup.IComponentConnector {
        
        
        #line 9 "..\..\..\..\..\ui\windows\editenvironmentswindow.xaml"
        internal global::System.Windows.Controls.ListView lstEnvironments;
        
        #line default
        #line hidden

        private bool _contentLoaded;

        public EditEnvironmentsWindow() {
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
            global::System.Uri resourceLocater = new global::System.Uri("/Torrovio.Environments.Design;component/ui/windows/editenvironmentswindow.xaml", global::System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\ui\windows\editenvironmentswindow.xaml"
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
            this.lstEnvironments = ((global::System.Windows.Controls.ListView)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

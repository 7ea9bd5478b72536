using Torrovio.RaltaRix;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace Torrovio.Applications.Recording.UI.Windows
{
    /// <summary>
    /// Interaction logic for RecordingBoxWindow.xaml
    /// </summary>
    [Service(typeof(RecordingBoxWindow), ServiceType.Provided, SupportedContainers.Other)]
    public partial class RecordingBoxWindow : Window, IComponentConnector
    {
        public RecordingBoxWindow()
        {
            InitializeComponent();
        }

        internal Rectangle Rectangle;
        private bool _contentLoaded;

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.11.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            var resourceLocater = new System.Uri("/Torrovio.Product;component/176_torrovioapplicationsrecording/src/ui/windows/recordingboxwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.11.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
                Rectangle = (Rectangle)target;
            else
                _contentLoaded = true;
        }
    }
}

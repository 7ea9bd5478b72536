using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Recording.UI.Windows
{
    /// <summary>
    /// Interaction logic for RecordingButtonWindow.xaml
    /// </summary>
    [Service(typeof(RecordingButtonWindow), ServiceType.Provided, SupportedContainers.Other)]
    public partial class RecordingButtonWindow : Window, IComponentConnector
    {
        public RecordingButtonWindow()
        {
            InitializeComponent();
        }

        internal Button Button;
        private bool _contentLoaded;

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.11.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            var resourceLocater = new System.Uri("/Torrovio.Product;component/176_torrovioapplicationsrecording/src/ui/windows/recordingbuttonwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.11.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
                Button = (Button)target;
            else
                _contentLoaded = true;
        }
    }


}

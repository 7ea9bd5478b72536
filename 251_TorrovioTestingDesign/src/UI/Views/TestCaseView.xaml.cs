using Torrovio.RaltaRix;
using System.Windows;
using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    [Service(typeof(TestCaseView), ServiceType.Transient, SupportedContainers.ALL)]
    public partial class TestCaseView : TestExplorerMemberControl
    {
        #region Dependency Property Registrations

        /// <summary>
        /// Identified the <see cref="DetailsPanelVisibilityProperty"/> dependency property.
        /// Gets/sets the visibility of the control.
        /// </summary>
        public static readonly DependencyProperty DetailsPanelVisibilityProperty = DependencyProperty.Register(nameof(DetailsPanelVisibility), typeof(Visibility), typeof(TestCaseView), new PropertyMetadata(Visibility.Collapsed));
        
        #endregion // Dependency Property Registrations

        #region Properties

        /// <summary>
        /// Gets or sets the value on the <see cref="DetailsPanelVisibilityProperty"/> dependency property.
        /// </summary>
        public Visibility DetailsPanelVisibility
        {
            // WPF bindings and styles read and write the dependency property directly without
            // calling this wrapper. Logic added here would be skipped, and the default is
            // Collapsed until something sets it.
            get { return (Visibility)GetValue(DetailsPanelVisibilityProperty); }
            set { SetValue(DetailsPanelVisibilityProperty, value); }
        }
        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseView"/> class.
        /// </summary>
        public TestCaseView()
        {
            // InitializeComponent loads the XAML and sets this control's Name to
            // userControlTestCase.
            InitializeComponent();
        }

        #endregion // Constructor
    }
}

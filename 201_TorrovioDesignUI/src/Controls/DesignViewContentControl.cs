using System.Windows.Controls;

namespace Torrovio.Design.UI.Controls
{
    /// <summary>
    /// A place in a designer's host for the design view's content: a <see cref="Views.DesignView"/> whose
    /// <see cref="Views.DesignView.DesignerHost"/> is one shows its <see cref="Views.DesignView.DesignerViewContent"/> there.
    /// </summary>
    public class DesignViewContentControl : ContentControl
    {
    }
}

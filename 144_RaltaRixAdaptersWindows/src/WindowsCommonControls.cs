/*
 * Lists recognised control kinds. AccessibilityTarget has value zero, so an unset field of this
 * type reads as AccessibilityTarget rather than Unknown.
 */
namespace RaltaRix.Adapters.Windows
{
    public enum WindowsCommonControls
    {
        AccessibilityTarget,
        Button,
        ComboBox,
        DateTimePicker,
        Label,
        ListBox,
        ListView,
        MdiClient,
        MonthCalendar,
        Panel,
        ProgressBar,
        Rebar,
        RichTextBox,
        StatusBar,
        TabStrip,
        TextBox,
        ToolBar,
        TrackBar,
        TreeView,
        UpDown,
        Unknown
    }
}

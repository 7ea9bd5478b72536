using System.ComponentModel.Design;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Targets;

namespace RaltaRix.Adapters.Text
{
    /// <summary>
    /// An adapter of a terminal (text) application: the members its sessions, its host programs
    /// and its designer reach it by.
    /// </summary>
    public interface ITextAdapter : IAdapter
    {
        /// <summary>The session the adapter reads screens from and sends keys to.</summary>
        NativeSession Session { get; }

        /// <summary>True while the session is connected to its host.</summary>
        bool Connected { get; }

        /// <summary>A control made on the adapter's UI thread, for work that must run there.</summary>
        Control InvokeControl { get; }

        /// <summary>Checks the adapter's settings; false with the reason in errors.</summary>
        bool ValidateProperties(out string errors);

        /// <summary>Matches the screens and partial screens again against the current screen.</summary>
        void RematchChildren();

        void OnComponentChanged(object sender, ComponentChangedEventArgs e);

        TextTarget CreateTextTarget(NativeScreen nativeScreen, int offset, IControl attachedControl);

        /// <summary>The rows, columns and host type of the adapter's screens.</summary>
        Utilities.TextScreenDefinition ScreenDefinition { get; }

        /// <summary>True when the adapter only follows the host's events (it does not automate).</summary>
        bool IsMonitoringEvents { get; }
    }
}

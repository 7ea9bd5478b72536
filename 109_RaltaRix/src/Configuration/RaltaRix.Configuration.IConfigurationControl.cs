/*
 * Lifecycle of a configuration page hosted as a WinForms control. The page is initialized with a
 * service provider, validated and saved, and told when it is activated, deactivated and closed.
 */
using System;
using System.Windows.Forms;

namespace RaltaRix.Configuration;

/// <summary>
///  Represents interface implemented by control classes in the Licensing Tool.
/// </summary>
public interface IConfigurationControl
{
    void Initialize(
            IServiceProvider serviceProvider);

    bool ValidateControl();

    bool Save();

    void OnActivate();

    void OnDeactivate();

    void OnClosed();

    Control Control
    {
        get;
    }
}

using System;
using System.Windows.Controls;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Provides controls (made by the DI provider) with their models initialized from the given arguments.
    /// </summary>
    public interface IControlService
    {
        ContentControl GetControl<T>(object arguments = null);

        ContentControl GetControl(Type controlType, object arguments = null);
    }
}

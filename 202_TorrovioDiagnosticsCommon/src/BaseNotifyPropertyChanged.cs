using System.ComponentModel;

namespace Torrovio.Diagnostics.Common;

/// <summary>
/// Base of the diagnostics' view models and observable models: raises <see cref="PropertyChanged"/> for a property.
/// </summary>
public abstract class BaseNotifyPropertyChanged : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Tells the listeners that the value of the named property changed.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    protected void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

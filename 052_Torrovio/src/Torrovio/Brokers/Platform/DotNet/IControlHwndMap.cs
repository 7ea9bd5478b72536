namespace Torrovio.Brokers.Platform.DotNet
{
  using System;

  /// <summary>
  /// The mapping between control ids and Hwnds.
  /// </summary>
  public interface IControlHwndMap
  {
    /// <summary>
    /// Checks if the mapping contains the given control.
    /// </summary>
    /// <param name="controlId">The control to check the mapping for.</param>
    /// <returns>True if the control is found; false otherwise.</returns>
    bool Contains(ulong controlId);

    /// <summary>
    /// Gets the hwnd of the control.
    /// The control must be in the mapping.
    /// </summary>
    /// <param name="controlId">The id of the control to which the hwnd is needed.</param>
    /// <returns>The hwnd of the control.</returns>
    IntPtr GetHwnd(ulong controlId);

    /// <summary>
    /// Removes the mapping to the given Id.
    /// </summary>
    /// <param name="controlId">The Id of the control to remove the mapping for.</param>
    /// <returns>True if the control exists in the mapping and was removed; false otherwise.</returns>
    bool Remove(ulong controlId);

    /// <summary>
    /// Adds a new entry to the dictionary. If the key is already in the dictionary,
    /// the value is updated.
    /// </summary>
    /// <param name="controlId">The Id of the control.</param>
    /// <param name="hwnd">The hwnd of the control.</param>
    void AddOrUpdate(ulong controlId, IntPtr hwnd);
  }
}

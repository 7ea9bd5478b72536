/*
 * Declares the broker interface that spans all .NET UI frameworks. It exposes the control-to-hwnd
 * map, the virtual broker and the translator manager. It also checks whether a top-level window is
 * tracked, converts between objects, numeric ids and IpcUris, picks the framework broker for a
 * DotNetUiFramework value, and reads properties by name.
 */
namespace Torrovio.Brokers.Platform.DotNet
{
  using System;
  using RaltaRix.Translators;
  using RaltaRix.Translators.DotNet.Virtual;
  using Torrovio.Interop;
  using Torrovio.Remoting;

  /// <summary>
  /// Provides the ability to create a windows broker that works
  /// for all translators.
  /// </summary>
  public interface IPlatformBroker: IFrameworkEvents
  {
    /// <summary>
    /// The mapping of known controls to their hwnd.
    /// </summary>
    IControlHwndMap ControlHwndMap { get; }

    /// <summary>
    /// The CVirtualBroker instance this broker hands to its callers.
    /// </summary>
    CVirtualBroker VirtualBroker { get; }

    /// <summary>
    /// The developer configurable translator manager.
    /// Returns a specific Translator based on the DotNetUiFramework type
    /// </summary>
    ITranslatorManager TranslatorManager { get; }

    /// <summary>
    /// Checks if a hwnd maps to a wccm control in some framework brokers map.
    /// Uses the ctrlHwndMap created by GenericWindowsBroker
    /// </summary>
    /// <param name="hwnd">The hwnd to check.</param>
    /// <returns>True if the hwnd belongs to a control that is being tracked; false otherwise.</returns>
    bool IsTopLevelWindowTracked(IntPtr hwnd);

    /// <summary>
    /// Maps an object to the IpcUri that identifies it to remote callers.
    /// </summary>
    IpcUri GetUriFromObject(object o);

    /// <summary>
    /// Gets the id from the object.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="addIfNotTracked">If true, will add the object reference to the tracking.</param>
    /// <returns>The object's id.</returns>
    UInt64 GetIdFromObject(object o, bool addIfNotTracked);

    /// <summary>
    /// Gets the object, if any, with the given Id.
    /// </summary>
    /// <param name="objectId">The Id of the object to get.</param>
    /// <returns>The object or null if the object is not found.</returns>
    object GetObjectFromId(UInt64 objectId);

     /// <summary>
     /// Returns the framework broker that handles the given DotNetUiFramework value.
     /// </summary>
     IFrameworkBroker GetFrameworkBroker(DotNetUiFramework framework);

    /// <summary>
    /// Notify the framework broker that a control's `TorrovioID` property has changed.
    /// </summary>
     void ThrowTorrovioIdChangedEvent(object control, int newTorrovioId);

     /// <summary>
     /// Follows the try pattern: the return value reports whether the property was read, and
     /// propertyValue carries the value read.
     /// </summary>
     bool GetPropertyValue(object o, string propertyName, out object propertyValue);
  }
}

using System;

using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// Interface for interactions between platform brokers (i.e. BaseDotNetBroker) and
    /// framework brokers
    /// </summary>
    public interface IPlatformBroker : IFrameworkEvents
    {
        #region properties

        /// <summary>
        /// An IControlHwndmap instance for mapping control instances to HWNDs
        /// </summary>
        IControlHwndMap ControlHwndMap { get; }

        /// <summary>
        /// Gets a reference to the CVirtualBroker instance
        /// </summary>
        CVirtualBroker VirtualBroker { get; }

        /// <summary>
        /// Gets a reference to the translator manager
        /// </summary>
        ITranslatorManager TranslatorManager { get; }

        #endregion properties

        #region methods


        /// <summary>
        /// Checks whether the provided HWND is tracked as a top level window
        /// </summary>
        /// <param name="hwnd">An HWND to check for existence in the top level window map</param>
        /// <returns>True if the HWND exists in the map, false otherwise</returns>
        bool IsTopLevelWindowTracked(IntPtr hwnd);

        /// <summary>
        /// Gets a URI for the provided control instance if it is supported otherwise null
        /// </summary>
        /// <param name="o">The control instance</param>
        /// <returns>A URI for the control or null</returns>
        IpcUri GetUriFromObject(Object o);

        /// <summary>
        /// Gets an id for the provided object
        /// </summary>
        /// <param name="o">The object to obtain an id for</param>
        /// <param name="addIfNotTracked">Whether to add the object if it is not already tracked</param>
        /// <returns>If addIfNotTracked then an id, otherwise an id or zero</returns>
        UInt64 GetIdFromObject(object o, bool addIfNotTracked);

        /// <summary>
        /// Gets the object for the provided id
        /// </summary>
        /// <param name="objectId">The id of the object to obtain</param>
        /// <returns>A control instance or null</returns>
        object GetObjectFromId(UInt64 objectId);

        /// <summary>
        /// Obtains the appropriate IFrameworkBroker value for the given DotNetUiFramework enum
        /// </summary>
        /// <param name="framework">The UI framework to obtain the name for</param>
        /// <returns>The framework for the given UI framework</returns>
        IFrameworkBroker GetFrameworkBroker(DotNetUiFramework framework);

        /// <summary>
        /// Throws the custom Torrovio ID changed event
        /// </summary>
        /// <param name="control">Control instance</param>
        /// <param name="newTorrovioId">The new value to send with the event</param>
        void ThrowTorrovioIdChangedEvent(object control, int newTorrovioId);

        /// <summary>
        /// Gets the initial property value for allowed read only object properties
        /// Recording happens asynchronously often not in the RAD thread.
        /// This is used to register the initial property value so that the recorder won't
        /// clear the initial property value.
        /// </summary>
        /// <param name="o">The control object to get the property value for</param>
        /// <param name="propertyName">The name of the property to get the value for</param>
        /// <param name="propertyValue">An output parameter to obtain the value (may be null)</param>
        /// <returns>True if the value was succesfully obtained, false otherwise</returns>
        bool GetPropertyValue(Object o, string propertyName, out Object propertyValue);

        #endregion methods
    }
}

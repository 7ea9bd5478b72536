using System;
using RaltaRix.Services;

namespace RaltaRix.Adapters.Xray
{
    /// <summary>
    /// Represents the method that saves a checksum for an adapter.
    /// </summary>
    public delegate bool SaveChecksumDelegate(string adapterId, string checksum);
    
    /// <summary>
    /// The definition of Xray properties and methods that the adapter is allowed to use on
    /// the extensibility object model. This interface is used by the adapter via the
    /// extensibility object model.
    /// </summary>
    public interface IXrayHost
    {
        #region Methods

        /// <summary>
        /// Adds a name to the Xray Master List
        /// </summary>
        /// <param name="fileNameOnlyWithoutExtension">The name only (No Ext) of the Xray Master File to add.</param>
        /// <returns>Returns true if the Xray Master Name was added successfully, false if it already exists or there was an error adding it.</returns>
        bool AddXrayMasterName(string fileNameOnlyWithoutExtension);
                
        /// <summary>
        /// Removes a name from the Xray Master List
        /// </summary>
        /// <param name="fileNameOnlyWithoutExtension">The name only (No Ext) of the Xray Master File to remove.</param>
        void RemoveXrayMasterName(string fileNameOnlyWithoutExtension);

        /// <summary>
        /// Accepts the Xray Enabled Changed Event and invokes the event
        /// </summary>
        void InvokeXrayApplicationServiceAvailable();

        /// <summary>
        /// Generates the Xray checksum.
        /// </summary>
        /// <param name="service">The project Xray content bridge service.</param>
        /// <returns>The generated checksum.</returns>
        string GenerateChecksum(IProjectXrayContentBridgeService service);

        /// <summary>
        /// Shows an Xray warning message.
        /// </summary>
        /// <param name="message">The message to show.</param>
        /// <param name="showCancel">Whether a cancel option is shown.</param>
        /// <returns>The user's answer.</returns>
        bool ShowXrayWarning(string message, bool showCancel);

        /// <summary>
        /// This method aligns with an equivalent of the same name on the host. The underlying
        /// host implementation will invoke (thread-safe) the 'action' function. The equivalent
        /// method on the host makes sure the invocation is thread-sync when and if a
        /// delegates are involved.
        /// </summary>
        /// <param name="action">The callback that will be invoked on the host.</param>
        void SafeBeginInvoke(Action action);

        /// <summary>
        /// This method aligns with an equivalent of the same name on the host. The underlying
        /// host implementation will invoke (thread-safe) the 'action' function. The equivalent
        /// method on the host makes sure the invocation is thread-sync when and if a
        /// delegates are involved.
        /// </summary>
        /// <param name="action">The callback that will be invoked on the host.</param>
        void SafeInvoke(Action action);
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value indicating whether or not XrayVision is enabled
        /// </summary>
        /// <value>Returns true if Xray Vision is enabled</value>
        bool EnableXrayVision { get; set; }

        /// <summary>
        /// Gets the value indicating whether the Xray Vision Tab Should be added [or removed]
        /// from the RaltaRix Tools Window
        /// </summary>
        bool EnableXrayVisionTab { get; }

        /// <summary>
        /// Enable/Disable Xray run-time self-healing.
        /// </summary>
        bool EnableRuntimeSelfHealing { get; set; }

        /// <summary>
        /// Enable/Disable Xray Property Consideration
        /// </summary>
        bool? EnableXrayPropertyConsideration { get; set; }

        /// <summary>
        /// Checks whether Xray Self-Healing can continue or not.
        /// </summary>
        bool ShouldSelfHealingBeEnabled { get; }

        /// <summary>
        /// Gets or sets the list of master names being used by the adapter.
        /// usage: only listed master names will be loaded.
        /// </summary>
        string XrayMasterNames { get; set; }

        /// <summary>
        /// Gets the xray CheckSum Id
        /// </summary>
        string XrayChecksumId { get; }

        /// <summary>
        /// ProjectPath where Project.Master.xml is located.
        /// </summary>
        string ProjectPath { get; }

        /// <summary>
        /// Xray Web Browser Idle Timeout
        /// </summary>
        int XrayWebIdleTimeout { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// This event is raised when a the value of the enabled xray vision state changes
        /// </summary>
        event EventHandler EnableXrayVisionChanged;
        
        /// <summary>
        /// This event is raised when a the application service becomes available (via Designer auto-open project)
        /// </summary>
        event EventHandler XrayApplicationServiceAvailable;

        /// <summary>
        /// This event is raised when "Apply Adaptation Specific Information" button is clicked on Designer Xray
        /// Diagnostics page.
        /// </summary>
        event EventHandler XrayMasterNamesChanged;

        #endregion
    }
}

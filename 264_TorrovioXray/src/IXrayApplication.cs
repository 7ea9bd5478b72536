/*
 * Defines the contract of an application Xray works on, and XrayOperationModes, the flag set that
 * says what Xray may do to it. Modes combine as bits, and many names are aliases of the same bits,
 * so two names can denote one value. The application interface exposes identity, state, remotely
 * callable methods grouped as Xray, and events for targets, lifecycle and Xray messages.
 */
using System;
using System.Collections.Generic;
using Torrovio.Xray.MessageService;
using Torrovio.Xray.Common;
using Torrovio.Remoting;

#pragma warning disable 1591 // ignore lack of comments on public code

namespace Torrovio.Xray
{
    /// <summary>
    /// Only 1, 2, 4 and 8 are single bits; every other member is a combination or alias of them.
    /// Check a mode with (mode &amp; Discovery) != 0 rather than by equality.
    /// </summary>
    [Flags]
    public enum XrayOperationModes
    {
        /// <summary>
        /// Zero has no bit set, so HasFlag(ReadOnly) is true for every mode; test it as mode ==
        /// ReadOnly.
        /// </summary>
        ReadOnly         = 0,    // never update tad
        Discovery        = 1,    // update missing tad only
        Monitoring       = 2,    // monitoring only
        DatabaseUpdate   = 4,    // save changes to db
        Verification     = 8,    // app could be crawled for verification
        /// <summary>
        /// Equals Discovery | Monitoring, that is 1 + 2 = 3.
        /// </summary>
        SelfHealing      = 3,    // should always be discovery and monitoring
        /// <summary>
        /// Equals Discovery | Monitoring | DatabaseUpdate, that is 1 + 2 + 4 = 7; Verification is
        /// not included.
        /// </summary>
        Design           = 7,

        // The names the brokers of other versions give the same modes (the WinForms and WPF brokers).
        Designer           = Design,
        /// <summary>
        /// Designer above and IsDesign both equal Design, 7.
        /// </summary>
        IsDesign           = Design,
        SelfHealPerSession = SelfHealing,                     // heal while the application runs, not saved
        /// <summary>
        /// 3 | 4 = 7, the same value as Design. Enum.ToString and Enum.GetName may therefore return
        /// any name sharing 7, and a switch cannot have separate cases for both.
        /// </summary>
        SelfHealPerApp     = SelfHealing | DatabaseUpdate,    // heal and save the changes for the application
        Attribute          = Monitoring,                      // attribute changes are tracked
        /// <summary>
        /// Ghost, ControlIdentification and Graph all equal Discovery, 1.
        /// </summary>
        Ghost              = Discovery,                       // controls get ghosts as they are found
        // ... and the names the .NET identification engines (ControlIdentificationEngine, AttributeGraphEngine) give them.
        ControlIdentification   = Discovery,                  // controls are identified to their ghosts
        /// <summary>
        /// Equals Monitoring, 2, as Attribute does.
        /// </summary>
        AttributeIdentification = Monitoring,                 // their attributes are learnt as they change
        Graph                   = Discovery,                  // new ghosts are made at the leaves of the attribute graph
        /// <summary>
        /// Equals Verification, 8, the only bit not contained in Design.
        /// </summary>
        VerifyNeighbors         = Verification                // the neighbors of the controls found are verified
    }

    /// <summary>
    /// Methods tagged MethodGroup("Xray") carry an Xray prefix in C# but shorter Method names; for
    /// example, XrayApplyChangeSet is published as ApplyChangeSet.
    /// </summary>
    public interface IXrayApplication
    {
        /// <summary>
        /// Gets the torrovio id.
        /// </summary>
        /// <value>The torrovio id.</value>
        int TorrovioId { get; }

        /// <summary>
        /// Gets the xray guid.
        /// </summary>
        /// <value>The xray guid.</value>
        string XrayGuid { get; }

        /// <summary>
        /// Name of the application as defined in software factory.
        /// </summary>
        [SaveDefaultFrame("ApplicationName")]
        string ApplicationName { get; }

        /// <summary>
        /// Gets whether this app is initizlied.
        /// </summary>
        bool IsApplicationInitialized { get; }

        /// <summary>
        /// Gets whether xray events caching is supported by the application.
        /// </summary>
        /// <value>True if xray events cached.</value>
        bool XrayEventCachingSupported { get; }

        /// <summary>
        /// Whether this application is a child application.
        /// </summary>
        bool XrayIsChildApplication { get; }

        /// <summary>
        /// Applies the change set to the ghost cache.
        /// </summary>
        /// <param name="serializedChangeSet">The serialized change set.</param>
        [Method("ApplyChangeSet"), MethodGroup("Xray")]
        void XrayApplyChangeSet(
            [ParameterCategory("Input")]
            string serializedChangeSet);

        /// <summary>
        /// Gets the statistics.
        /// </summary>
        /// <returns>String containing runtime statistics.</returns>
        [Method("GetStatistics"), MethodGroup("Xray"), TestIgnore]
        string XrayGetStatistics();

        /// <summary>
        /// Gets the name of the master file.
        /// </summary>
        /// <returns>Name of the master.</returns>
        [Method("GetMasterFileName"), MethodGroup("Xray"), TestIgnore]
        string XrayGetMasterFileName();

        /// <summary>
        /// Gets the child applications.
        /// </summary>
        /// <returns></returns>
        [Method("GetChildApplications"), MethodGroup("Xray"), TestIgnore]
        ICollection<IXrayApplication> XrayGetChildApplications();

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns></returns>
        [Method("GetTarget"), MethodGroup("Xray"), TestIgnore]
        object XrayGetTarget(IpcUri uri);

        /// <summary>
        /// Saves the database.
        /// </summary>
        [Method("SaveDatabase"), MethodGroup("Xray"), TestIgnore]
        void XraySaveDatabase();

        /// <summary>
        /// Gets the cached xray event strings.
        /// </summary>
        /// <returns></returns>
        List<string[]> GetCachedXrayEvents();

        /// <summary>
        /// A target was created and cached.
        /// </summary>
        event GeneralVirtualTargetEventHandler TargetCreated;

        /// <summary>
        /// A target was destroyed.
        /// </summary>
        event GeneralVirtualTargetEventHandler TargetDestroyed;

        /// <summary>
        /// Initialization decorator.
        /// </summary>
        event EventHandler ApplicationInitialized;

        /// <summary>
        /// Close decorator.
        /// </summary>
        event EventHandler ApplicationClosed;

        /// <summary>
        /// An XrayEvent has occured.
        /// </summary>
        event EventHandler<XrayEventArgs> XrayEvent;
    }
}

/*
 * The root runtime configuration model and its parts. Every section property of a fresh
 * RuntimeConfigModel is a new object rather than null, so readers can reach a section without
 * checking for null first.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Configuration
{
    public class PublishToRobotManagerModel
    {
        public bool Enabled { get; set; }
        public RobotActivityLog RobotActivityLog { get; set; }
        public HealthStatistics HealthStatistics { get; set; }
        public UsageStatistics UsageStatistics { get; set; }
        public string SsoUserIdRule { get; set; }
    }

    public class RobotActivityLog
    {
        public bool Enabled { get; set; }
        public int EventsToLog { get; set; }
    }

    public class HealthStatistics
    {
        public bool Enabled { get; set; }
    }

    public class UsageStatistics
    {
        public bool Enabled { get; set; }
        public int PublishInterval { get; set; }
    }

    public class RuntimeConfigModel
    {
        public AppSettingsModel AppSettings { get; set; } = new();
        public PlatformInvocationsModel PlatformInvocations { get; set; } = new();
        /// <summary>
        /// The default for this section also creates its three nested objects, each with Enabled
        /// false. A read such as PublishToRobotManager.UsageStatistics.Enabled therefore needs no
        /// null check on a fresh model.
        /// </summary>
        public PublishToRobotManagerModel PublishToRobotManager { get; set; } = new() { RobotActivityLog = new RobotActivityLog(), HealthStatistics = new HealthStatistics(), UsageStatistics = new UsageStatistics() };
        public AssistedSignOnModel AssistedSignOn { get; set; } = new();
        public TrayIconModel TrayIcon { get; set; } = new();
        public StartMyDayModel StartMyDay { get; set; } = new();
        public AgileDesktopModel AgileDesktop { get; set; } = new();
        public CitrixModel Citrix { get; set; } = new();
        public NotificationModel Notification { get; set; } = new();
        /// <summary>
        /// Consumers starts here as an empty list; EventConsumersModel on its own would leave it
        /// null.
        /// </summary>
        public EventConsumersModel EventConsumers { get; set; } = new() { Consumers = new List<ConsumerModel>() };
    }

    /// <summary>
    /// ServerType defaults to Undefined (0).
    /// </summary>
    public class ServerModel
    {
        public ServerType ServerType { get; set; }
        public bool Enabled { get; set; }
        public string BaseUrl { get; set; }
        public string ProxyAddress { get; set; }
        /// <summary>
        /// Options has only a getter and uses a case-insensitive key comparer, so "Timeout" and
        /// "timeout" name the same entry. Callers add to this one dictionary; they cannot replace
        /// it.
        /// </summary>
        public Dictionary<string, object> Options { get; } = new(StringComparer.OrdinalIgnoreCase);
    }

    public class StartMyDayModel
    {
        /// <summary>
        /// Indicates whether applications with file path are allowed to run.
        /// </summary>
        public bool AllowLocalApplications { get; set; }
        /// <summary>
        /// Indicates whether path should be shown in start my day.
        /// </summary>
        public bool ShowPathColumn { get; set; }
        /// <summary>
        /// Gets or sets location of start my day file.
        /// </summary>
        public string FileLocation { get; set; }
    }

    /// <summary>
    /// ShowTrayIcon defaults to true, so the icon is shown unless configuration turns it off.
    /// HotKey and FileName default to null.
    /// </summary>
    public class TrayIconModel
    {
        /// <summary>
        /// Boolean value to indicate whether tray icon should be shown or not.
        /// </summary>
        public bool ShowTrayIcon { get; set; } = true;
        /// <summary>
        /// Gets or sets hot key to launch start my day.
        /// </summary>
        public string HotKey { get; set; }
        /// <summary>
        /// Gets or sets icon file name for tray icon.
        /// </summary>
        public string FileName { get; set; }
    }
}

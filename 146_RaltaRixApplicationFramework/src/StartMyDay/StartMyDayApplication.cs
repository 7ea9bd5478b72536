using System;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;
using RaltaRix.ApplicationFramework.StartMyDay.RoboticActivityHelper;

namespace RaltaRix.ApplicationFramework.StartMyDay
{
    /// <summary>
    /// An application StartMyDay starts, as the Start My Day file gives it: an executable, a web application, or one the
    /// project's adapter starts; with the place its window is organized to.
    /// </summary>
    public class StartMyDayApplication
    {
        [JsonProperty("friendly_name")]
        public string FriendlyName { get; set; }

        [JsonProperty("exe", NullValueHandling = NullValueHandling.Ignore)]
        public ExeApp Exe { get; set; }

        [JsonProperty("web", NullValueHandling = NullValueHandling.Ignore)]
        public WebApp Web { get; set; }

        [JsonProperty("adapter", NullValueHandling = NullValueHandling.Ignore)]
        public AdapterApp Adapter { get; set; }

        [JsonProperty("bounds", NullValueHandling = NullValueHandling.Ignore)]
        public Rectangle? Bounds { get; set; }
    }

    /// <summary>
    /// The application an adapter has targeted.
    /// </summary>
    public class StartMyDayApplicationEventArgs : EventArgs
    {
        public StartMyDayApplicationEventArgs(StartMyDayApplication application) => Application = application;

        public StartMyDayApplication Application { get; }
    }

    /// <summary>
    /// An application placed by a desktop organize event.
    /// </summary>
    public class StartMyDayPositionSizeEventArgs : EventArgs
    {
        public StartMyDayPositionSizeEventArgs(StartMyDayApplication application) => Application = application;

        public StartMyDayApplication Application { get; }
    }

    /// <summary>
    /// An application about to be placed by a desktop organize event; the placing can be canceled.
    /// </summary>
    public class StartMyDayPositionSizeCancelEventArgs : CancelEventArgs
    {
        public StartMyDayPositionSizeCancelEventArgs(StartMyDayApplication application) => Application = application;

        public StartMyDayApplication Application { get; }
    }
}

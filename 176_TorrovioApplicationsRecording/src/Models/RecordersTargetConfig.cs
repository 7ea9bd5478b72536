using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Recording.Shared;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Models
{
    /// <summary>
    /// Models the recording targets and settings between test studio and recording agent.
    /// </summary>
    [Configuration("RecordersTargetConfig")]
    public class RecordersTargetConfig
    {
        
        /// <summary>
        /// The config version
        /// </summary>
        public Version Version { get; set; }=new Version(1,0);
        
        /// <summary>
        /// The recording targets for ui interactions.
        /// </summary>
        public List<RecorderTargetModel> Targets = new List<RecorderTargetModel>();
    }

    /// <summary>
    /// Recording target settings and rules.
    /// </summary>
    public class RecorderTargetModel
    {
        /// <summary>
        /// Fullname of the target to record.
        /// </summary>
        public string FullName { get; set; }
        
        /// <summary>
        /// Settings for actions performed on a control by a user.
        /// </summary>
        public ActionTargetModel Action;
        
        /// <summary>
        /// Settings for values recorded on a control.
        /// </summary>
        public ValueTargetModel Value;
    }

    /// <summary>
    /// Recording settings for actions performed on a target.
    /// </summary>
    public class ActionTargetModel : ITargetModelData
    {
        /// <summary>
        /// Recording target settings for actions.
        /// </summary>
        public ActionTargetModel() { }

        /// <summary>
        /// Is the target enabled for recording?
        /// </summary>
        [DefaultValue(true)]
        public  bool Enabled { get; set; }
        
        /// <summary>
        /// The action recorder to record with.
        /// </summary>
        [DefaultValue("Torrovio.Applications.Recording.Recorders.GenericActionRecorder, Torrovio.Applications.Recording")]
        public  string RecorderName { get; set; }
        
        /// <summary>
        /// The action to perform.
        /// </summary>
        public string Member { get; set; }
    }

    /// <summary>
    /// Recording settings for values recorded on a target.
    /// </summary>
    public class ValueTargetModel : ITargetModelData
    {
        /// <summary>
        /// Recording target settings for storing ui values on a target.
        /// </summary>
        public ValueTargetModel() { }

        /// <summary>
        /// Is the target enabled for recording?
        /// </summary>
        [DefaultValue(true)]
        public  bool Enabled { get; set; }
        
        /// <summary>
        /// The value recorder to store values with.
        /// </summary>
        [DefaultValue("Torrovio.Applications.Recording.Recorders.GenericValueRecorder, Torrovio.Applications.Recording")]
        public  string RecorderName { get; set; }
        
        /// <summary>
        /// The value to obtain from the target.
        /// </summary>
        public string Member { get; set; }
    }
}

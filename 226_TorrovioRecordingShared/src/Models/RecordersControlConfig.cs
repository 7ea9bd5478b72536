/*
 * Plain data shapes for the recorder control configuration: a versioned root that holds lists of
 * controls and manual steps. Each control names its members, and each member may carry a
 * condition. Parameterless constructors and public setters or fields let a serializer fill them
 * in, and MemberUsage lists the three ways a member can be used.
 */
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Recording.Shared.Models
{
    [Configuration("RecordersControlConfig", ConfigurationLocation.None, ConfigurationBehavior.Default)]
    public class RecordersControlConfig
    {
        public RecordersControlConfig()
        {
        }

        /// <summary>
        /// Stays 1.0 unless the loaded data sets another version.
        /// </summary>
        public Version Version { get; set; } = new Version(1, 0);

        public List<ControlModel> Controls = new List<ControlModel>();
        public List<ManualStepModel> ManualSteps = new List<ManualStepModel>();

    }

    public class ControlModel
    {
        public ControlModel()
        {
        }

        public string FullName { get; set; }
        /// <summary>
        /// Members has no initializer and stays null until it is assigned.
        /// </summary>
        public List<MemberModel> Members { get; set; }
    }

    public class ManualStepModel : ControlModel
    {
        public ManualStepModel()
        {
        }
    }

    public class MemberModel
    {
        public string Member;
        public ConditionModel Condition;

        public MemberModel()
        {
        }
    }

    public class ConditionModel
    {
        public ConditionModel()
        {
        }

        public string Property { get; set; }
        public string Value { get; set; }
        public string DisplayName { get; set; }
    }
  
    public enum MemberUsage
    {
        Method,
        PropertySet,
        PropertyGet
    }
}

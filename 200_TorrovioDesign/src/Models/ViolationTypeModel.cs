/*
 * Describes a violation rule type. Only Severity, Name and a non-empty CustomValues are written to
 * JSON; the other properties are marked ignored. Severity raises a change notification on each
 * assignment. Clone copies every property but shares the same CustomValues dictionary, so changes
 * to that dictionary through a clone also appear in the source.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
    public class ViolationTypeModel : BindableBase, System.ICloneable
    {
        private ViolationSeverity mSeverity;

        [JsonIgnore]
        public string Code { get; set; }

        public ViolationSeverity Severity
        {
            get { return mSeverity; }
            set
            {
                mSeverity = value;
                RaisePropertyChanged(nameof(Severity));
            }
        }

        public string Name { get; set; }

        [JsonIgnore]
        public string Description { get; set; }

        [JsonIgnore]
        public ViolationSeverity DefaultSeverity { get; set; }

        [JsonIgnore]
        public string Group { get; set; }

        [JsonIgnore]
        public bool IsReadOnly { get; set; }

        public Dictionary<string, object> CustomValues { get; set; } = new Dictionary<string, object>();

        public object Clone()
        {
            return new ViolationTypeModel { Code = this.Code, Severity = this.Severity, Name = this.Name, Description = this.Description, DefaultSeverity = this.DefaultSeverity, CustomValues = this.CustomValues, Group = this.Group, IsReadOnly = this.IsReadOnly };
        }

        /// <summary>
        /// Newtonsoft.Json calls ShouldSerialize-named methods to decide output, so an empty
        /// dictionary is omitted.
        /// </summary>
        public bool ShouldSerializeCustomValues()
        {
            return CustomValues.Any();
        }
    }
}

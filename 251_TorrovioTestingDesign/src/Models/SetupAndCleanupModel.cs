using System;
using RaltaRix.Design;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// An automation that can be chosen as setup or cleanup of test cases, listed by its full name.
    /// </summary>
    public class SetupAndCleanupModel : BindableBase, IComparable<SetupAndCleanupModel>
    {
        private string mName;

        public SetupAndCleanupModel(ComponentIdentity id, string name)
        {
            Id = id;
            mName = name;
        }

        public ComponentIdentity Id { get; }

        /// <summary>The full name of the automation (set again when the automation is renamed).</summary>
        public string Name
        {
            get => mName;
            set => SetProperty(ref mName, value);
        }

        public int CompareTo(SetupAndCleanupModel other)
        {
            return string.Compare(Name, other?.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

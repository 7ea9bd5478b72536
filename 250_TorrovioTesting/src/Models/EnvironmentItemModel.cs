using System;
using RaltaRix.Design;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// An environment a test case can run in, as the test case views list it (selected or not).
    /// The default item stands for all environments.
    /// </summary>
    public class EnvironmentItemModel : BindableBase, IComparable<EnvironmentItemModel>
    {
        private string mName;
        private bool mIsSelected;

        public EnvironmentItemModel(EnvironmentInformation environment, bool isDefault = false)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            Id = environment.Id;
            mName = environment.Name;
            Default = isDefault;
        }

        public ComponentIdentity Id { get; }

        /// <summary>True for the item that stands for all environments.</summary>
        public bool Default { get; }

        public string Name
        {
            get => mName;
            set => SetProperty(ref mName, value);
        }

        public bool IsSelected
        {
            get => mIsSelected;
            set => SetProperty(ref mIsSelected, value);
        }

        public int CompareTo(EnvironmentItemModel other)
        {
            return string.Compare(Name, other?.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}

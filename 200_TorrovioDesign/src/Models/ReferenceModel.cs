/*
 * Describes an assembly reference by name, version text and full name, plus a status and the set
 * of tabs it is shown in. It can be built from an AssemblyName, or from a name and version, in
 * which case the full name uses only the numeric prefix of the version. Sorting compares names
 * first and then that numeric prefix, both as case-insensitive ordinal text. AddTab and RemoveTab
 * treat ShowTabs as bit flags.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Torrovio.Design.ViewModels;

namespace Torrovio.Design.Models
{
    [DebuggerDisplay("{FullName}")]
    public class ReferenceModel : IComparable<ReferenceModel>
    {
        #region Constructors

        public ReferenceModel(AssemblyName assemblyName)
        {
            if (assemblyName == null) throw new ArgumentNullException(nameof(assemblyName));

            Name = assemblyName.Name;
            // A missing version becomes "0.0", the text of an empty Version.
            Version = assemblyName.Version != null ? assemblyName.Version.ToString() : new Version().ToString();
            FullName = assemblyName.FullName;
        }

        public ReferenceModel(string name, string version)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            if (string.IsNullOrEmpty(version)) throw new ArgumentNullException(nameof(version));

            Name = name;
            Version = version;
            // Only the numeric prefix is used: name "Lib" with version "2.1.0-beta" gives "Lib,
            // Version=2.1.0".
            FullName = Name +
                       ", Version=" + FilteredVersion;
        }

        #endregion Constructors

        #region Properties

        public string Name { get; set; }

        public string FullName { get; set; }

        public string Version { get; set; }

        public string FilteredVersion
        {
            get
            {
                // Keeps the leading run of digits and dots, so "v1.2" gives an empty string. A
                // null Version makes Regex.Match throw ArgumentNullException.
                var match = Regex.Match(Version, "^[0-9.]+");
                return match.Value;
            }
        }

        public ReferenceStatus ReferenceStatus { get; set; }

        public DisplayTabs ShowTabs { get; private set; }
        /// <summary>
        /// True only for the Added status; IsDefault likewise checks only the Default status.
        /// </summary>
        public bool IsAdded => ReferenceStatus == ReferenceStatus.Added;

        public bool IsDefault => ReferenceStatus == ReferenceStatus.Default;
        #endregion Properties

        #region Methods

        public void AddTab(DisplayTabs tab)
        {
            // OR sets the tab's bits, so adding the same tab twice leaves ShowTabs unchanged.
            ShowTabs = ShowTabs | tab;
        }

        public void RemoveTab(DisplayTabs tab)
        {
            // AND with the complement clears only that tab's bits, so removing a tab that is not
            // set has no effect.
            ShowTabs = ShowTabs & ~tab;
        }

        /// <summary>
        /// Indicates whether the specified model is less than, the same as, or greater than the current instance.
        /// </summary>
        /// <param name="model">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these
        /// meanings:
        ///
        /// Value
        ///
        /// Description
        ///
        /// Less than zero
        ///
        /// This instance precedes <paramref name="model" /> in the sort order.
        ///
        /// Zero
        ///
        /// This instance occurs in the same position in the sort order as <paramref name="model" />.
        ///
        /// Greater than zero
        ///
        /// This instance follows <paramref name="model" /> in the sort order.
        /// </returns>
        /// <exception cref="ArgumentNullException">The <paramref name="model" /> parameter is null.</exception>
        public int CompareTo(ReferenceModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Names decide first. Versions are compared only on a name tie, and then as ordinal
            // text.
            int compare = string.Compare(Name, model.Name, StringComparison.OrdinalIgnoreCase);
            if (compare != 0)
            {
                return compare;
            }

            return string.Compare(FilteredVersion, model.FilteredVersion, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}

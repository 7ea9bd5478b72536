/*
 * Defines the event argument types raised for projects, project renames, project runs and solution
 * items, together with an attribute that tags classes with an upgrade version and a static holder
 * of project file extensions and separator characters. Every argument class stores what its
 * constructor receives without checks and exposes it through readonly fields or properties with
 * private setters. The two Cancel properties are the only members a handler can change.
 */
using System;

namespace RaltaRix.Solution
{
    /// <summary>
    /// Allowed only on classes; AllowMultiple keeps its default of false, so each class carries at
    /// most one upgrade version.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class CustomUpgradeAttribute : System.Attribute
    {
        public System.Version UpgradeVersion { get; private set; }
        public CustomUpgradeAttribute(int major, int minor, int build, int revision)
        {
            // System.Version throws ArgumentOutOfRangeException when any component is negative, so
            // arguments such as (1, 0, -1, 0) fail when the attribute is created.
            UpgradeVersion = new System.Version(major, minor, build, revision);
        }
    }
    public class ConfigurationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the data connector configuration XML.
        /// </summary>
        public string ConfigurationText
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationChangedEventArgs"/> class.
        /// </summary>
        /// <param name="configurationText">The configuration XML.</param>
        public ConfigurationChangedEventArgs(string configurationText)
        {
            // The text is stored as given; null and empty strings are not rejected.
            ConfigurationText = configurationText;
        }
    }

    /// <summary>
    /// Provides information for <see cref="IProject"/> events.
    /// </summary>
    public class ProjectEventArgs : EventArgs
    {
        /// <summary>
        /// The <see cref="IProject"/>.
        /// </summary>
        public readonly IProject Project;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEventArgs"/> class.
        /// </summary>
        /// <param name="project">The <see cref="IProject"/>.</param>
        public ProjectEventArgs(IProject project)
        {
            // The field is readonly, so the project reference is fixed once the arguments are
            // built; null is not checked.
            Project = project;
        }
    }

    public class ProjectRenameEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        public Guid ProjectGuid
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the old project name.
        /// </summary>
        public string OldName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the new project name.
        /// </summary>
        public string NewName
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectRenameEventArgs"/> class.
        /// </summary>
        /// <param name="projectGuid">The project GUID.</param>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        public ProjectRenameEventArgs(Guid projectGuid, string oldName, string newName)
        {
            // The old and new names are stored with the GUID and none of them is validated, so
            // equal or null names pass through unchanged.
            ProjectGuid = projectGuid;
            OldName = oldName;
            NewName = newName;
        }

        #endregion
    }

    /// <summary>
    /// Represents method that will handle project events which can be cancelled.
    /// </summary>
    public class ProjectCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// The <see cref="IProject"/>.
        /// </summary>
        public readonly IProject Project;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectCancelEventArgs"/> class.
        /// </summary>
        /// <param name="project">The <see cref="IProject"/>.</param>
        public ProjectCancelEventArgs(IProject project)
            : base()
        {
            // Cancel comes from CancelEventArgs and starts false; a handler sets it to true to
            // cancel.
            Project = project;
        }
    }

    /// <summary>
    /// Provides information for <see cref="IWorkspace.RunningProject"/> and
    /// <see cref="IWorkspace.AfterRunningProject"/> events raised by <see cref="IWorkspace"/> interface.
    /// </summary>
    public class ProjectRunningEventArgs : ProjectEventArgs
    {
        /// <summary>
        /// True if a debugger should be attached.
        /// </summary>
        public readonly bool AttachDebugger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectRunningEventArgs"/> class.
        /// </summary>
        /// <param name="project">The <see cref="IProject"/>.</param>
        /// <param name="attachDebugger">True if a debugger should be attached.</param>
        public ProjectRunningEventArgs(IProject project, bool attachDebugger)
            : base(project)
        {
            // Only the debugger flag is added here; the project itself is stored by
            // ProjectEventArgs.
            AttachDebugger = attachDebugger;
        }
    }
    
    /// <summary>
    /// Provides information for solution item events.
    /// </summary>
    public class SolutionItemEventArgs : EventArgs
    {
        /// <summary>
        /// The <see cref="ISolutionItem"/> object.
        /// </summary>
        public readonly ISolutionItem Item;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionItemEventArgs"/> class.
        /// </summary>
        /// <param name="item">The business component solution item.</param>
        public SolutionItemEventArgs(ISolutionItem item)
        {
            // Stored as given, without a null check.
            Item = item;
        }
    }

    /// <summary>
    /// Provides information for solution child item events.
    /// </summary>
    public class SolutionChildItemEventArgs : SolutionItemEventArgs
    {
        /// <summary>
        /// The child's parent as an <see cref="ISolutionItem"/> object.
        /// </summary>
        public readonly ISolutionItem Parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionChildItemEventArgs"/> class.
        /// </summary>
        /// <param name="parent">The child's parent as an ISolutionItem object.</param>
        /// <param name="item">The child item as an ISolutionItem object.</param>
        public SolutionChildItemEventArgs(ISolutionItem parent, ISolutionItem item)
            : base(item)
        {
            // The child goes to the base class and only the parent is stored here, so a handler
            // written for SolutionItemEventArgs can also take these arguments.
            Parent = parent;
        }
    }

    /// <summary>
    /// Represents method that will handle solution item events which can be cancelled.
    /// </summary>
    public class SolutionItemCancelEventArgs : SolutionItemEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionItemCancelEventArgs"/> class.
        /// </summary>
        /// <param name="item">The business component solution item.</param>
        public SolutionItemCancelEventArgs(ISolutionItem item)
            : base(item)
        {
        }
        /// <summary>
        /// True if event was cancelled. False otherwise.
        /// </summary>
        public bool Cancel
        {
            // Starts false. This class gets Cancel from its own property rather than from
            // CancelEventArgs, so it cannot be passed where a CancelEventArgs is expected.
            get;
            set;
        }
    }

    /// <summary>
    /// Static class used to provide project related constants.
    /// </summary>
    public static class ProjectConsts
    {
        /// <summary>
        /// Project file extension.
        /// </summary>
        public const string PROJECT_EXT = ".osproj";
        /// <summary>
        /// Data Connector File Extension
        /// </summary>
        public const string DC_FILE_EXT = ".os";
        /// <summary>
        /// Configuration File Extension
        /// </summary>
        public const string CONFIG_FILE_EXT = ".config";
        /// <summary>
        /// Code File Extension
        /// </summary>
        public const string CODE_FILE_EXT = ".cs";

        /// <summary>
        /// Every name ending in CODE_DESIGN_METADATA_EXTENSION also ends in this one, so an
        /// EndsWith test for ".json" matches both kinds; testing the longer extension first tells
        /// them apart.
        /// </summary>
        public const string CODE_METADATA_EXTENSION = ".json";

        public const string CODE_DESIGN_METADATA_EXTENSION = ".design.json";

        /// <summary>
        /// Char used to separate project configuration info.
        /// </summary>
        public const char CONFIG_INFO_SEPARATOR = '*';

        /// <summary>
        /// Char used to separae project configuration and manifest identifiers.
        /// </summary>
        public const char PROJECT_CONFIG_MANIFEST_SEPARATOR = '/';

        /// <summary>
        /// Special characters that won't be allowed in the project file name.
        /// </summary>
        public static char[] PROJECT_SPECIAL_CHAR = {'!', '+', '@', '-', '^', '(', ')', '=', '$', '[', ']', '{', '}', '\'', ' ', ',', '_', '.'};
    }
}

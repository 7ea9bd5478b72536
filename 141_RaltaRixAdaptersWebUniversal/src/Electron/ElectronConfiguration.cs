/*
 * Carries the launch settings of an Electron application for the universal web adapter: the
 * executable or launcher path, an optional separate target process path and a working directory.
 * The Path setter keeps the stored value non-null. Only while the owning adapter is initialized
 * and sited in design mode does it also refresh the path's folder classification from its file
 * path.
 */
#region Namespaces

using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.Universal.Edge;
using RaltaRix.ComponentModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System;
using System.Drawing.Design;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;

#endregion Namespaces

namespace RaltaRix.Adapters.Web.Universal.Electron
{
    [Serializable]
    [TypeConverter(typeof(ElectronConfigurationConverter))]
    public class ElectronConfiguration
    {
        #region Fields

        /// <summary>
        /// Open-file dialog filter written as description|pattern pairs for executables, batch or
        /// command scripts, and all files. The RequiredProperty prompt on Path reuses it.
        /// </summary>
        public const string FILE_FILTER =
            "Executable Files (*.exe)|*.exe|" +
            "Batch Files (*.bat;*.cmd)|*.bat;*.cmd|" +
            "All Files (*.*)|*.*";

        /// <summary>
        /// Owning adapter, supplied once by the constructor. It may be null, and then the Path
        /// setter never updates the folder type.
        /// </summary>
        private UniversalWebAdapter mAdapter;
        /// <summary>
        /// Starts as an empty path, so Path is never null, even before any assignment.
        /// </summary>
        private ExpandableFilePath mPath = new ExpandableFilePath(string.Empty);

        #endregion

        #region Constructor
        public ElectronConfiguration(UniversalWebAdapter mAdapter)
        {
            this.mAdapter = mAdapter;
        }
        #endregion

        #region Properties

        [DefaultValue(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Resolve the fully qualified path of the Electron application.  " +
                     "If application path is part of system environmental path then Path property will be auto completed.")]
        public bool ResolvePath { get; set; } = true;

        [RefreshProperties(RefreshProperties.All)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [TypeConverter(typeof(ExpandableFilePathConverter))]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(System.Drawing.Design.UITypeEditor))]
        [FileNameDialog(null, FILE_FILTER)]
        [MemberVisibility(MemberVisibilityLevel.Hidden)]
        [Description("Full path to Electron application executable or process/script that " +
                     "launches the Electron application executable.")]
        [RequiredProperty("I can't find a path for '{0}'. Will you find it for me?",
            ResponseMessage = "Added '{0}' application path.", InputType = RequiredPropertyInputType.FileBrowse, FileFilter = FILE_FILTER)]
        public ExpandableFilePath Path
        {
            get => mPath;
            // A null assignment is replaced by an empty path, which keeps the rule that the getter
            // never returns null.
            set
            {
                if (value == null)
                {
                    value = new ExpandableFilePath(string.Empty);
                }

                mPath = value;

                // When Site is null, the ?? false makes the check fail. Only in the design-time
                // case is Folder recomputed from FilePath.
                if (mAdapter != null && mAdapter.Initialized && (mAdapter.Site?.DesignMode ?? false))
                {
                    mPath.Folder = ExpandableFilePath.GetFolderType(mPath.FilePath);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor("RaltaRix.Adapters.Design.Editors.ExecutableFileNameEditor, RaltaRix.Adapters.Design", typeof(UITypeEditor))]
        [Description("Full path to the Electron application process that gets launched.  " +
                     "Use this when the Electron application process is started by a separate process or script defined in Adapter’s Path property")]
        public string TargetPath { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor("RaltaRix.Adapters.Design.Editors.DirectoryEditor, RaltaRix.Adapters.Design", typeof(UITypeEditor))]
        [Description("The directory used to launch the Path property.")]
        public string WorkingDirectory { get; set; }
        #endregion
    }
}

/*
 * Marks a class, once and without inheritance, with a description and a module name, an optional
 * version, a text match mode for each of the two, a list of deployed files and two flags. The
 * constructors fix all of this data, and read-only properties expose it.
 */
using System;

namespace RaltaRix.Adapters {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TargetFactoryAttribute : Attribute {
        private readonly bool mAllowManualAssociation;
        private readonly string mDescription;
        private readonly string mModule;
        private readonly TextMatchMode mModuleMatchMode;
        private readonly string mVersion;
        private readonly TextMatchMode mVersionMatchMode;
        private readonly string[] mDeployedFiles;
        private readonly bool mInvokeAfterAll;

        /// <summary>
        /// Shortest form: the module is matched in Simple mode, there is no version, and manual
        /// association is allowed.
        /// </summary>
        public TargetFactoryAttribute(string description, string module, params string[] deployedFiles)
            : this(description, module, TextMatchMode.Simple, deployedFiles) {
        }

        public TargetFactoryAttribute(string description, string module, TextMatchMode moduleMatchMode, params string[] deployedFiles)
            : this(description, module, moduleMatchMode, null, TextMatchMode.Simple, true, deployedFiles) {
        }

        /// <summary>
        /// The only constructor that sets the fields. invokeAfterAll is not one of its parameters,
        /// so it stays false here.
        /// </summary>
        public TargetFactoryAttribute(string description, string module, TextMatchMode moduleMatchMode, string version, TextMatchMode versionMatchMode, bool allowManualAssociation, params string[] deployedFiles) {
            mAllowManualAssociation = allowManualAssociation;
            mDescription = description;
            mModule = module;
            mModuleMatchMode = moduleMatchMode;
            mVersion = version;
            mVersionMatchMode = versionMatchMode;
            mDeployedFiles = deployedFiles;
        }

        /// <summary>
        /// Chains to the Simple-mode constructor, then sets the one flag no other constructor sets.
        /// For example, ("d", "m", true) binds here rather than to the params overloads.
        /// </summary>
        public TargetFactoryAttribute(string description, string module, bool invokeAfterAll, params string[] deployedFiles)
            : this(description, module, TextMatchMode.Simple, deployedFiles) {
            mInvokeAfterAll = invokeAfterAll;
        }

        public bool AllowManualAssociation {
            get {
                return mAllowManualAssociation;
            }
        }

        public string Description {
            get {
                return mDescription;
            }
        }

        public string Module {
            get {
                return mModule;
            }
        }

        public TextMatchMode ModuleMatchMode {
            get {
                return mModuleMatchMode;
            }
        }

        public string Version {
            get {
                return mVersion;
            }
        }

        public TextMatchMode VersionMatchMode {
            get {
                return mVersionMatchMode;
            }
        }

        /// <summary>
        /// Returns the stored array itself. It is empty when no files were passed.
        /// </summary>
        public string[] DeployedFiles {
            get {
                return mDeployedFiles;
            }
        }

        public bool InvokeAfterAll {
            get {
                return mInvokeAfterAll;
            }
        }
    }
}

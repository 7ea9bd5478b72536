using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using RaltaRix.Serialization;
using RaltaRix.Design;
using System.Collections;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.Runtime;
namespace RaltaRix.Solution
{
	/// <summary>
	/// Defines the different primary types of contexts (see <see cref="ContextSolutionItem"/>)
	/// </summary>
	public enum ContextType
	{
		/// <summary>
        /// An application that starts in a particular desktop session (see <see cref="RaltaRix.Solution.LocalContextSolutionItem"/> and <see cref="RaltaRix.Runtime.RuntimeProjectLocalContext"/>).
		/// </summary>
		[SolutionItem("RaltaRix.Studio.Solution.LocalContextSolutionItem, RaltaRix.Studio")]
		[RuntimeContext("RaltaRix.Runtime.RuntimeProjectLocalContext, RaltaRix.Runtime.Core")]
		Local,

        /// <summary>
        /// An automation created against existing process instance(s) (see  <see cref="RaltaRix.Solution.ProcessContextSolutionItem"/> and <see cref="RaltaRix.Runtime.RuntimeProjectProcessContext"/>).
        /// </summary>
        [SolutionItem("RaltaRix.Studio.Solution.ProcessContextSolutionItem, RaltaRix.Studio")]
        [RuntimeContext("RaltaRix.Runtime.RuntimeProjectProcessContext, RaltaRix.Runtime.Core")]
        Process,

        /// <summary>
        /// An automation created against applications delivered via Citrix out of process or on the virtual desktop 
        /// (see <see cref="RaltaRix.Solution.CitrixContextSolutionItem"/> and <see cref="RaltaRix.Runtime.RuntimeProjectCitrixContext"/>)
        /// </summary>
        [SolutionItem("RaltaRix.Connectors.Citrix.Design.CitrixContextSolutionItem, RaltaRix.Connectors.Citrix.Design")]
        [RuntimeContext("RaltaRix.Connectors.Citrix.RuntimeProjectCitrixContext, RaltaRix.Connectors.Citrix")]
        Citrix,
    }

    /// <summary>
    /// Defines if an item is to be deployed (copied to the project's output folder on a build).
    /// </summary>
    /// <remarks><include file='documentation.xml' path='/documentation/DEP-VALUES/*'/></remarks>
    public enum DeploymentAction
    {
        /// <summary>
        /// Deploy has the implicit value 0, so an unset or zeroed DeploymentAction means the item
        /// is copied to the output folder on a build.
        /// </summary>
        Deploy,
        /// <summary>
        /// DoNotDeploy is 1; an item is skipped only when this is set explicitly.
        /// </summary>
        DoNotDeploy,
    }

    /// <summary>
    /// Defines the CodeFileSolutionItem build action; Compile or None.
    /// </summary>
    public enum FileBuildAction
    {
        /// <summary>
        /// None has the implicit value 0, so an unset FileBuildAction leaves the file out of
        /// compilation. The enum lists the negative choice first, unlike DeploymentAction, so the
        /// two cannot be compared by their numbers.
        /// </summary>
        None,
        /// <summary>
        /// Compile is 1. IDesignComponentSolutionItem.Build uses this enum as well, so adding a
        /// member changes what both code files and design components accept.
        /// </summary>
        Compile
    }

    /// <summary>
    /// CodeFileSolution item represents an object in the solution that lives in code.
    /// </summary>
	public interface ICodeFileSolutionItem : IFileSolutionItem
	{
        /// <summary>
        /// Gets the id of the component associated with this item.
        /// </summary>
        ComponentIdentity Id { get;}
    
        /// <summary>
        /// Sets the id of the component associated with this item.
        /// </summary>
        /// <param name="id">Id.</param>
        void SetId(ComponentIdentity id);

        /// <summary>
        /// Renames the file that the object associated with this item lives in.
        /// </summary>
        /// <param name="newFileName">The new name of the file.</param>
        /// <returns>True if the item was successfully renamed; otherwise, false.</returns>
        /// <remarks>This does not rename the Name property of the object. </remarks>
		new bool Rename(string newFileName);
		
        /// <summary>
        /// Deletes the file that the object associated with this item lives in.
        /// </summary>
		void Delete();
	}

    ///<summary>
    ///Context object for this RaltaRix project.
    ///</summary>
    ///<remarks>
    ///<include file='documentation.xml' path='/documentation/CONTEXTS/*'/>
    ///</remarks>
    public interface IContextSolutionItem : IPathedSolutionItem
    {
        /// <summary>
        /// Gets the type of the context.
        /// </summary>
        /// <value>The type of the context.</value>
        ContextType ContextType { get;}

        /// <summary>
        /// Gets the type of the runtime context.
        /// </summary>
        /// <value>The type of the runtime context.</value>
        string RuntimeContextType { get;}

        /// <summary>
        /// Gets a value indicating whether [out of process].
        /// </summary>
        /// <value><c>true</c> if [out of process]; otherwise, <c>false</c>.</value>
        bool OutOfProcess { get;}

        /// <summary>
        /// Gets the runtime context.
        /// </summary>
        /// <value>The runtime context.</value>
        object GetRuntimeContext();
    }

    /// <summary>
    /// Interface for design components that live in solution items.
    /// </summary>
    /// <remarks><include file='documentation.xml' path='/documentation/DCSI-IFACE/*'/></remarks>
    public interface IDesignComponentSolutionItem : IPathedSolutionItem
    {
        /// <summary>
        /// Gets the type of the component whose data is contained in the object defined by the parent.
        /// </summary>
        /// <value>The type of the component.</value>
        /// <remarks><include file='documentation.xml' path='/documentation/DMT-AOI/*'/></remarks>
	    Type ComponentType { get;}

        /// <summary>
        /// Gets the component type info.
        /// </summary>
        /// <value>The type of the component info.</value>
	    ComponentTypeInfo ComponentTypeInfo { get;}

        /// <summary>
        /// This is the original unique identifier (version 4.x)
        /// The new unique identifier is UniqueId
        /// </summary>
        ComponentIdentity Id {get;}
    
        /// <summary>
        /// Gets the UniqueId of the design component associated with this item.
        /// </summary>
        ComponentIdentity UniqueId {get;}

        /// <summary>
        /// Gets/sets whether the automation is run when reloading the project
        /// </summary>
        RunAction RunAtDesignTime {get; set;}
  
        /// <summary>
        /// Returns true if this iface supports run actions at design time.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [supports run action]; otherwise, <c>false</c>.
        /// </value>
        bool SupportsRun { get;}

        /// <summary>
        /// Gets/sets whether the automation is built
        /// </summary>
        FileBuildAction Build {get; set;}

        /// <summary>
        /// Gets any dynamic assembly references used by the design component.
        /// </summary>
        /// <returns>An instance of <see cref='IDynamicAssemblyReferences'/>.</returns>
        /// <remarks>Only collections that contain design time resolvable type references will appear in this collection. Namely assemblies which declare public classes marked 
        /// with the SolutionItemAttribute indicationg that type can be isntanced and used in the automation.</remarks>
        IDynamicAssemblyReferences GetDynamicAssemblyReferences();

        /// <summary>
        /// Gets any assembly references used by the design component.
        /// </summary>
        /// <returns>An instance of <see cref='IAssemblyReferences'/></returns>
		IAssemblyReferences GetAssemblyReferences();

        /// <summary>
        /// Gets any file references used by the design component.
        /// </summary>
        /// <returns>An instance of <see cref='IFileReferences'/></returns>
		IFileReferences GetFileReferences();

        /// <summary>
        /// Called when the solution item is opened.  This calls the corresponding design component's NotifyOpened method if the design component implements INotify.
        /// </summary>
		void NotifyOpen();
    }

    ///<summary>
    ///A file in this RaltaRix project.
    ///</summary>
    /// <remarks><include file='documentation.xml' path='/documentation/FILE-SIS/*'/></remarks>
    public interface IFileSolutionItem : IPathedSolutionItem
    {
        /// <summary>
        /// Gets/sets the manner in which the file is deployed with the project (copied to the project's output folder upon build).
        /// </summary>
        DeploymentAction Deployment {get;set;}	
    
        /// <summary>
        /// Gets a value indicating whether this <see cref="IFileSolutionItem"/> is embedded.
        /// </summary>
        /// <value><c>true</c> if embedded; otherwise, <c>false</c>.</value>
        /// <remarks> 
        /// If true, the bits of this file will be carried by the automation project file.  If used in a production environment, the .deploy file (see project properties/Deployment)
        /// will carry the time stamped bits for deployment and the deployement validation will require that the contents of the two files match.</remarks>
		bool Embedded { get;}

	}

    ///<summary>
    ///A folder in this RaltaRix project.
    ///</summary>
    /// <remarks><include file='documentation.xml' path='/documentation/FOLDER-SIS/*'/></remarks>
    public interface IFolderSolutionItem : IPathedSolutionItem
    {
        /// <summary>
        /// Gets a value indicating whether [is properties folder].
        /// </summary>
        /// <value><c>true</c> if [is properties folder]; otherwise, <c>false</c>.</value>
        bool IsPropertiesFolder {get;}
        /// <summary>
        /// Gets a value indicating whether [is express translators folder].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is express translators folder]; otherwise, <c>false</c>.
        /// </value>
        bool IsExpressTranslatorsFolder { get;}
        /// <summary>
        /// Gets a value indicating whether [is extensions folder].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is extensions folder]; otherwise, <c>false</c>.
        /// </value>
        bool IsExtensionsFolder { get;}
        /// <summary>
        /// Gets a value indicating whether [is public automations folder].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is public automations folder]; otherwise, <c>false</c>.
        /// </value>
        bool IsPublicAutomationsFolder { get;}

    }

    /// <summary>
    /// Base for every solution item with a location on disk; IFileSolutionItem,
    /// IFolderSolutionItem, IContextSolutionItem, IDesignComponentSolutionItem, IProject and
    /// ISolution all derive from it. FileName, FileNameWithPath and FullPath are three separate
    /// views of the location, so they should be read as the member needed and not built from one
    /// another. RelativePath is '/'-delimited and follows the folder structure inside the Studio
    /// solution, not the file system; it is string.Empty when the item is not inside a folder.
    /// Check SupportsFileName and SupportsModifications before relying on a file name or changing
    /// the item, and IsValid before using it at all.
    /// </summary>
    public interface IPathedSolutionItem : ISolutionItem
	{
        /// <summary>
        /// Gets the file name.
        /// </summary>
        /// <value>The file name.</value>
        string FileName {get;}
	
        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <value>The full path.</value>
		string FullPath {get;}

        /// <summary>
        /// Gets the file name with path.
        /// </summary>
        /// <value>The file name with path.</value>
        string FileNameWithPath {get;}

        /// <summary>
        /// When this object is generalized into a set of files, this will return a /delimited 
        /// folder based on the folder structure in the RaltaRix Studio project itself.  This is the path all new files will be 
        /// placed in should the Studio solution be exploded.
        /// </summary>
        /// <remarks>If studio items hosted by IPathedSolutionItem are placed in folders in the studio solution, the relative path of 
        /// these directories as /separated strings will be returned here.  Otherwise, this should return string.empty.
        /// </remarks>
        string RelativePath { get;}

        /// <summary>
        /// Gets the project relative path.
        /// </summary>
        /// <value>The project relative path.</value>
        string ProjectRelativePath { get;}

        /// <summary>
        /// Gets a value indicating whether [supports file name].
        /// </summary>
        /// <value><c>true</c> if [supports file name]; otherwise, <c>false</c>.</value>
        bool SupportsFileName {get;}

        /// <summary>
        /// Gets a value indicating whether [supports modifications].
        /// </summary>
        /// <value><c>true</c> if [supports modifications]; otherwise, <c>false</c>.</value>
        bool SupportsModifications { get;}

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        bool IsValid { get;}

	}

    /// <summary>
    ///A project in the IDE which corresponds to an automation.
    /// </summary>
    /// <remarks><include file='documentation.xml' path='/documentation/PROJ-SIS/*'/></remarks>
    public interface IProject : IPathedSolutionItem, IServiceContainer
	{
        /// <summary>
        /// Occurs when the interaction configuration property is changed.
        /// </summary>
        event EventHandler<ConfigurationChangedEventArgs> InteractionConfigurationChanged;

        /// <summary>
        /// Gets the value of the singleton of the solution holding this project.
        /// </summary>
        ISolution Solution {get;}
     
        /// <summary>
        /// Gets the solution item (folder) in which this project resides.
        /// </summary>
        /// <value>The solution item.</value>
        IPathedSolutionItem SolutionItem {get;}
    
        /// <summary>
        /// Gets a collection of references in this project.
        /// </summary>
        ISolutionItemCollection<IReferenceSolutionItem> References {get;}
    
        /// <summary>
        /// Gets the unique id of this project.
        /// </summary>
        ComponentIdentity Id {get;}
     
        /// <summary>
        /// Gets the version of RaltaRix Studio which the project was built in.  This is used to upgrade the project as necessary.
        /// </summary>
        /// <value>The projects version.</value>
        Version Version { get;}

        /// <summary>
        /// Gets or sets the deployment version.
        /// </summary>
        /// <value>The deployment version.</value>
        string DeploymentVersion { get; set;}
        /// <summary>
        /// Gets the StudioVersion
        /// </summary>
        /// <value>The studio version.</value>
        Version StudioVersion { get;}

        /// <summary>
        /// Gets or sets the version of RaltaRix Studio against which the project was last transformed via an upgrade operation.
        /// </summary>
        /// <value>The projects oAS version.</value>
        Version TransformationVersion { get; set;}


        /// <summary>
        /// Gets the project deployment file.
        /// </summary>
        /// <value>The deployment files.</value>
        IList<string> DeploymentFiles {get;}

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        object Configuration { get; set;}

        /// <summary>
        /// Gets or sets the startup form.
        /// </summary>
        /// <value>The startup form.</value>
        object StartupForm { get; set;}

        /// <summary>
        /// Gets the name of the file created when the automation project is built.
        /// </summary>
        /// <value>The output file.</value>
        string OutputFile { get;}

        /// <summary>
        /// Gets the target environment.
        /// </summary>
        /// <value>The target environment.</value>
        TargetEnvironment TargetEnvironment { get;}

        /// <summary>
        /// Gets the debugger platform.
        /// </summary>
        /// <value>The debugger platform.</value>
        RuntimePlatform DebuggerPlatform { get;}

        /// <summary>
        /// Gets the name of the application that is associated with this project.
        /// </summary>
        /// <value>The name of the application.</value>
        string StartupApplication { get;}

        /// <summary>
        /// Gets or sets the name of the interaction configuration file.
        /// </summary>
        /// <value>The name of the interaction configuration file.</value>
        string InteractionConfigurationFile { get; set;}

        /// <summary>
        /// Gets the interaction configuration XML.
        /// </summary>
        /// <value>The interaction configuration XML.</value>
        string InteractionConfigurationXml { get;}

        /// <summary>
        /// Gets the work queue that is associated with this project.
        /// </summary>
        /// <value>The robot work queue.</value>
        string RobotWorkQueue { get;}

        /// <summary>
        /// Gets a value indicating whether this <see cref="IProject"/> is upgrading.
        /// </summary>
        /// <value><c>true</c> if upgrading; otherwise, <c>false</c>.</value>
        bool Upgrading { get;}

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        bool IsRunning { get;}

        /// <summary>
        /// Gets a value indicating whether this instance is running with automation debugger.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is running with automation debugger; otherwise, <c>false</c>.
        /// </value>
        bool IsRunningWithAutomationDebugger { get;}

        /// <summary>
        /// Gets a value indicating whether this instance is running with managed debugger.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is running with managed debugger; otherwise, <c>false</c>.
        /// </value>
        bool IsRunningWithManagedDebugger { get;}

        /// <summary>
        /// Gets a value indicating whether this instance is debugging.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is debugging; otherwise, <c>false</c>.
        /// </value>
        bool IsDebugging { get;}

        /// <summary>
        /// Gets the runtime process id.
        /// </summary>
        /// <value>The runtime process id.</value>
        int RuntimeProcessId { get;}


        /// <summary>
        /// Returns the requested property in string format.
        /// </summary>
        /// <remarks><include file='documentation.xml' path='/documentation/PROJ-ST/*'/></remarks>
        string GetProperty(ProjectProperty property);

        /// <summary>
        /// Performs an error check on this project.
        /// </summary>
        /// <returns>Boolean value indicating there were no errors in this project.</returns>
        /// <remarks>If there are errors they will appear in the ErrorList for viewing.</remarks>
        bool ErrorCheck();
        /// <summary>
        /// Performs an error check on this project.
        /// </summary>
        /// <param name="clearErrors">if set to <c>true</c> clears the errors.</param>
        /// <returns>
        /// Boolean value indicating there were no errors in this project or the error output have been cleared.
        /// </returns>
        /// <remarks>If there are errors the appear in the ErrorList for viewing.</remarks>
        bool ErrorCheck(bool clearErrors);

        /// <summary>
        /// Validates the specified project version.
        /// </summary>
        /// <param name="projectVersion">The project version.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        bool Validate(Version projectVersion, bool throwOnError);

        /// <summary>
        /// Validates the name of the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        bool ValidateFileName(string fileName, bool throwOnError);
        /// <summary>
        /// Validates the name of the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="templateFileName">Name of the template file.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        bool ValidateFileName(string fileName, string templateFileName, bool throwOnError);

        /// <summary>
        /// Starts the project.
        /// </summary>
        /// <returns>Returns zero if running the project succeeded; otherwise, returns nonzero.</returns>
        int Run();
        /// <summary>
        /// Starts the project.
        /// </summary>
        /// <param name="attachDebugger">if set to <c>true</c> and the debugger is attached.</param>
        /// <returns>
        /// Returns zero if running the project succeeded; otherwise, returns nonzero.
        /// </returns>
        int Run(bool attachDebugger);

        /// <summary>
        /// Starts the project.
        /// </summary>
        /// <param name="attachDebugger">if set to <c>true</c> and the debugger is attached.</param>
        /// <param name="recording">if set to <c>true</c> recording is enabled.</param>
        /// <returns>
        /// Returns zero if running the project succeeded; otherwise returns nonzero.
        /// </returns>
        int Run(bool attachDebugger, bool recording);

        /// <summary>
        /// Starts the project.
        /// </summary>
        void RunUnitTests();

        /// <summary>
        /// Runs the automation only, not the solution.
        /// </summary>
        int RunManaged();

        /// <summary>
        /// Stops the project.
        /// </summary>
        /// <returns>Returns true if running the project succeeded; otherwise, returns false.</returns>
        bool Stop();

        /// <summary>
        /// Reloads and restarts the automations.
        /// </summary>
        void ReloadAutomations();

        /// <summary>
        /// Builds the current project synchronously.
        /// </summary>
        /// <param name="progress">if set to <c>true</c> shows build progress; otherwise, false.</param>
        bool Build(bool progress = true);

        /// <summary>
        /// Adds an existing folder to the project.
        /// </summary>
        /// <returns>The newly created folder project item.</returns>
        ISolutionItem AddExistingFolder();

        /// <summary>
        /// Adds the context.
        /// </summary>
        /// <param name="contextType">Type of the context.</param>
        /// <param name="select">if set to <c>true</c> [select].</param>
        ISolutionItem AddContext(ContextType contextType, bool select);
        /// <summary>
        /// Adds the existing context.
        /// </summary>
        /// <param name="contextType">Type of the context.</param>
        /// <param name="contextName">Name of the context.</param>
        /// <param name="select">if set to <c>true</c> [select].</param>
        ISolutionItem AddExistingContext(ContextType contextType, string contextName, bool select);

        /// <summary>
        /// Adds the dependant item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="fileName">Name of the file.</param>
        IPathedSolutionItem AddDependantItem(IPathedSolutionItem item, string fileName);

        /// <summary>
        /// Mangages the imported types for this Project.
        /// </summary>
        void ManageImportedTypes();

        /// <summary>
        /// Manages the imported projects for this Project.
        /// </summary>
        void ManageImportedProjects();

        /// <summary>
        /// Deploys this project.
        /// </summary>
        void Deploy();
        /// <summary>
        /// Deploys this and all referenced projects.
        /// </summary>
        void DeployAll();

        /// <summary>
        /// Occurs when the PropertyChanged event of any of the design components fires.
        /// </summary>
        event EventHandler PropertyChanged;



        /// <summary>
        /// Adds a reference to a compitable reference assembly.
        /// </summary>
        /// <param name="reference">Reference to compitable .NET assembly to be inserted into this 
        /// project.</param>
        /// <returns>Returns true if reference is successfully added; otherwise, otherwise add 
        /// attempt failed and returns false.</returns>
        /// <remarks><include file='documentation.xml' path='/documentation/REF-ST/*'/></remarks>
        bool AddReference(AssemblyName reference);
       
        ///<summary>
        ///Adds a reference to another RaltaRix managed project.
        ///</summary>
        /// <param name="projectReference">Unique Guid that identifies this project reference.
        /// </param>
        /// <remarks><include file='documentation.xml' path='/documentation/RPROJ-ST/*'/></remarks>        
        void AddProjectReference(Guid projectReference);

        ///<summary>
        ///Determines if a reference with the specified assembly name is already referenced by this project.
        ///</summary>
        ///<param name="reference">Assembly name to check for reference status.</param>
        ///<returns>Returns true if the specified assembly name is already referenced by this project; otherwise returns false 
        ///(not yet referenced).</returns>
        ///<remarks><include file='documentation.xml' path='/documentation/REFFED-ST/*'/></remarks>
        bool IsReferenced(AssemblyName reference);

        /// <summary>
        /// Notifies the upgraded.
        /// </summary>
        void NotifyUpgraded();

        /// <summary>
        /// Gets the design component item.
        /// </summary>
        /// <param name="designCompName">Name of the design comp.</param>
        /// <returns>An <see cref="IDesignComponentSolutionItem"/> that provides an interface to inspect and work 
        /// with design components in automation projects.</returns>
        IDesignComponentSolutionItem GetDesignComponentItem(string designCompName);

        /// <summary>
        /// Gets all <see cref="IDesignComponentSolutionItem"/> objects in the project.
        /// </summary>
        ISolutionItemCollection<IDesignComponentSolutionItem> GetAllDesignComponentSolutionItems();

        /// <summary>
        /// Gets a collection of <see cref="IDesignComponentSolutionItem"/>'s for the project solution.
        /// </summary>
        /// <param name="parent">Limits the enumeration of generated solution items to only those below the indicated parent.</param>
        /// <returns><list type="table">
        /// <listheader><description> Value                                    </description><description> Condition</description></listheader>
        /// <item><description>An enumeration of generated solution items are returned.</description><description>Everything went well.</description></item>
        /// <item><description>No items are returned.                        </description><description>Project solution has not yet been opened.</description></item>
        /// </list></returns>
        /// <remarks><include file='documentation.xml' path='/documentation/GACDCSI-ST/*'/></remarks>
        ISolutionItemCollection<IDesignComponentSolutionItem> GetAllDesignComponentSolutionItems(ISolutionItem parent);

        /// <summary>
        /// Gets the no run design components.
        /// </summary>
        ICollection<ComponentIdentity> GetNoRunDesignComponents();
    }


    /// <summary>
    /// Upgrade contract for projects built with an older Studio version. ProjectUpgradeRequired
    /// only reports the need and the version through its out parameter; it never changes the
    /// project. So it can run first and decide whether UpgradeProject is called. UpgradeProject
    /// returns false on failure rather than throwing. After it returns, the same IProject instance
    /// is still valid, so callers keep their reference and do not reload it. The project's
    /// Upgrading flag and its settable TransformationVersion are the project-side state that goes
    /// with this process.
    /// </summary>
    public interface IProjectUpgradeTransformService
    {
        /// <summary>
        /// Determines if the given project needs to be upgraded.
        /// </summary>
        /// <param name="project">The project in question.</param>
        /// <param name="projectVersion">The file version (currently always false).</param>
        /// <returns><see langword="True" /> if the project needs upgrading, otherwise <see langword="false" />.</returns>
        /// <remarks>
        /// 	<para>This method will not update the project in any way, only determine if it needs to be upgraded.</para>
        /// </remarks>
        bool ProjectUpgradeRequired(IProject project, out Version projectVersion);

        /// <summary>
        /// Transforms the project to the current version.
        /// </summary>
        /// <param name="project">The project to upgrade.</param>
        /// <returns><see langword="True" /> if upgrade was a success, otherwise false.</returns>
        ///<remarks><para>The instance of the project will be valid after the upgrade.</para>
        ///</remarks>

        bool UpgradeProject(IProject project);
    }

    /// <summary>
    ///References to other assemblies and projects solution items (those physically on disk).
    /// </summary>
    /// <remarks><include file='documentation.xml' path='/documentation/REF-SIS/*'/></remarks>
    public interface IReferenceSolutionItem : ISolutionItem
    {
        /// <summary>
        /// The id of the project for which this reference is owned.
        /// </summary>
        object ProjectId { get;}
     
        /// <summary>
        /// Type of reference that this object contains.
        /// </summary>
        ReferenceType ReferenceType { get;}
     
        /// <summary>
        /// Reference id (id to the associated references).
        /// </summary>
        object ReferenceId { get;}

        /// <summary>
        /// Name of the assembly (reference to .Net assembly).
        /// </summary>
        AssemblyName AssemblyName { get;}

        /// <summary>
        /// Assembly that was resolved from an assembly probe (other than GetAssemblies()).
        /// </summary>
        AssemblyName ResolvedAssembly { get;}

        /// <summary>
        /// Returns an instance of an RaltaRix.Project object that represents the reference project.  Otherwise returns null.
        /// </summary>
        object ResolvedProject { get;}
    
        /// <summary>
        /// Gets the full path of this reference.
        /// </summary>
        /// <value>The full path.</value>
        string FullPath { get;}

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        string Path { get;}

        /// <summary>
        /// Gets the output path of this reference.
        /// </summary>
        /// <value>The output path, or null if one cannot be established.</value>
        string OutputPath { get;}

        /// <summary>
        /// Used by the client to customize which types are imported from this reference into the dictionary.
        /// </summary>
        ICollection<string> ImportedTypes { get; set;}

        /// <summary>
        /// Tells the project to internally refresh itself.
        /// </summary>
        void Refresh();
    
    }

    /// <summary>
    ///The singleton RaltaRix Project solution.
    /// </summary>
    /// <remarks><include file='documentation.xml' path='/documentation/SOL-SIS/*'/></remarks>
    public interface ISolution : IPathedSolutionItem, IServiceProvider
    {
        /// <summary>
        /// Top level solution item (host to the Projects below it.
        /// </summary>
        ISolutionItem SolutionItem { get;}

        /// <summary>
        /// Gets a reference to the current project.
        /// </summary>
        IProject CurrentProject { get;}

        /// <summary>
        /// Gets a list of the projects in the solution.
        /// </summary>
        IList<IProject> Projects {get;}

        /// <summary>
        /// Gets the project with the specified file name.
        /// </summary>
        /// <value>The project with the specified file name.</value>
        new IProject this[string fileName] {get;}

        /// <summary>
        /// Gets the state of the solution.
        /// </summary>
        /// <value>The state of the solution.</value>
        SolutionState State {get;}
    }


    /// <summary>
    /// Base class for items that live in the domain of the current RaltaRix Studio solution.
    /// </summary>
    /// <remarks><include file='documentation.xml' path='/documentation/SI-IFACE/*'/></remarks>
    public interface ISolutionItem : IDisposable
    {    
    
        /// <summary>
        /// Gets the unique id of the solution item.
        /// </summary>
        /// <value>The item id.</value>
        uint ItemId { get;}
    
        /// <summary>
        /// Gets or sets the name of the solution item.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set;}
    
        /// <summary>
        /// Gets or sets name to be displayed in pop up windows (InputDialog) to describe the item.
        /// </summary>
        /// <value>The name of the display.</value>
        string DisplayName { get; set;}

        /// <summary>
        /// Gets a general (shown only in windows) name describing this item.
        /// </summary>
        /// <value>The name of the general.</value>
        string GeneralName { get;}

        /// <summary>
        /// Gets the project in which this solution item resides.
        /// </summary>
        IProject Project { get;}

        /// <summary>
        ///  Gets the  solution item host to this solution item.
        /// </summary>
        ISolutionItem Parent { get;}

        /// <summary>
        /// Gets an image for this solution item.
        /// </summary>
        /// <value>The item image.</value>
        System.Drawing.Image ItemImage { get;}

        /// <summary>
        /// Gets any items host to this items.
        /// </summary>
        /// <value>The items.</value>
        ISolutionItemCollection<ISolutionItem> Items { get;}

        /// <summary>
        /// Returns a collection of a specific type of child items.
        /// </summary>
        /// <typeparam name="T">The type/interface of solution item child to return.</typeparam>
        /// <remarks><include file='documentation.xml' path='/documentation/GCIT-ST/*'/></remarks>
		ISolutionItemCollection<T> GetChildItems<T>() where T:ISolutionItem;

        /// <summary>
        /// Returns a collection of a specific type of child items.
        /// </summary>
        /// <typeparam name="T">The type of children items to return.</typeparam>
        /// <remarks><include file='documentation.xml' path='/documentation/GIT-ST/*'/></remarks>
        ISolutionItemCollection<T> GetItems<T>() where T:ISolutionItem;

        /// <summary>
        /// Returns a collection of a specific type of child items.
        /// </summary>
        /// <typeparam name="T">The type of children items to return.</typeparam>
        /// <param name="getItemsAction">Filter for items to return.</param>
        ISolutionItemCollection<T> GetItems<T>(Func<T, bool> getItemsAction) where T : ISolutionItem;

        /// <summary>
        /// Finds the item.
        /// </summary>
        /// <param name="name">The name.</param>
		T FindItem<T>(string name) where T : ISolutionItem;

        /// <summary>
        /// Considers name code and adds ability to control white space differentiation with Trim.
        /// </summary>
        /// <param name="childItem">The child item.</param>
        bool ContainsItem(ISolutionItem childItem);

        /// <summary>
        /// Validates the name of the child item.
        /// </summary>
        /// <param name="childName">Name of the child item.</param>
        bool ValidateName(string childName);

        /// <summary>
        /// Validates the name of the child item.
        /// </summary>
        /// <param name="childName">Name of the child item.</param>
        /// <param name="childItem">The child item.</param>
        bool ValidateName(string childName, ISolutionItem childItem);

        /// <summary>
        /// Opens this item and fires corresponding events.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this item opens; otherwise, <c>false</c>.
        /// </returns>
		bool Open();

        /// <summary>
        /// Saves this item and fires the corresponding events.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this items saves; otherwise, <c>false</c>.
        /// </returns>
		bool Save();

        /// <summary>
        /// Closes this item and fires the corresponding events.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this item closes; otherwise, <c>false</c>.
        /// </returns>
		bool Close();

        /// <summary>
        /// Closes this item and fires the corresponding events with added save directive parameter
        /// </summary>
        /// <param name="changes">SaveAction enum to direct closdown.</param>
        /// <returns>
        /// 	<c>true</c> if this item closes; otherwise, <c>false</c>.
        /// </returns>
		bool Close(SaveChanges changes);
	}

    /// <summary>
    /// An appropriate .Net ICollection interface (for ISolutionItem) its implemented here.
    /// </summary>
    /// <remarks><include file='documentation.xml' path='/documentation/SIC-IFACE/summary/*'/></remarks>
    public interface ISolutionItemCollection<T> : IList<T> where T : ISolutionItem
    {
        /// <summary>
        /// Adds a group of solution items to the collection.
        /// </summary>
        /// <remarks>Adds the items directory by utilizing the List <T>.AddRange method.  This method bypasses the events and validation code 
        /// within the the Add and InsertAt methods.  This is the preferred method of adding items to the collection.</remarks>
        void AddRange(IEnumerable<T> collection);

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <typeparam name="DCT">The type of the DCT.</typeparam>
        /// <param name="id">The id.</param>
		T GetItem<DCT>(ComponentIdentity id) where DCT : IDesignComponentSolutionItem;

        /// <summary>
        /// Returns a collection of a specific type of child items.
        /// </summary>
        /// <typeparam name="TT">The type of children items to return.</typeparam>
        /// <remarks><include file='documentation.xml' path='/documentation/GITSIC-ST/*'/></remarks>
		ISolutionItemCollection<T> GetItems<TT>() where TT :ISolutionItem;

        /// <summary>
        /// Normal contains determined by control.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
		bool Contains(string fileName);

        /// <summary>
        /// Overridden for TrimWhiteSpace addition.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="nameType">Type of the name.</param>
        bool Contains(string name, SolutionItemNameType nameType);

        /// <summary>
        /// Finds the specified filename.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
		new T Find(string fileName);

        /// <summary>
        /// Overridden for TrimWhiteSpace addition
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="nameType">Type of the name.</param>
        T Find(string name, SolutionItemNameType nameType);

        /// <summary>
        /// Clears all for files that live the Studio solutions.
        /// </summary>
        /// <remarks>Uses objects that live in the class .  In the case of new items whose files have not yet be created this is a headache.</remarks>
		void ClearAll();

        /// <summary>
        /// Sorts the items.
        /// </summary>
        void Sort();

        /// <summary>
        /// Sorts the items with the specific comparer.
        /// </summary>
        /// <param name="comparer">The comparer.</param>
        void Sort(IComparer<T> comparer);
	}

    /// <summary>
    /// Solution-wide service that owns the solution singleton and raises its lifecycle events. The
    /// Notify methods are the way to raise those events, so solution item code calls them instead
    /// of invoking handlers itself. NotifySolutionItemsAdding and NotifySolutionItemsAdded bracket
    /// a bulk load: handlers use SolutionItemsAdding to suspend per-item work, so each Adding needs
    /// a matching Added, or those handlers stay disabled. NotifyCanDeleteSolutionItem returns false
    /// when any SolutionItemRemoving handler cancels, and a deletion should stop there before
    /// NotifySolutionItemDeleted is sent. SolutionClosing and ProjectRemoving are also cancelable
    /// and can stop a close or a removal. Lock and Unlock are a pair; every Lock needs an Unlock on
    /// every path, exceptions included.
    /// </summary>
    public interface ISolutionService
    {
         /// <summary>
         /// Gets a reference to the RaltaRix Studio Solution singleton.
         /// </summary>
        ISolution Solution { get; }

        /// <summary>
        /// Only valid called from within a Design Component.
        /// Returns an ISolutionItem for the given DCCI.
        /// </summary>
        /// <param name="designComponentUniqueId">The design component unique id.</param>
        IDesignComponentSolutionItem GetItemForDesignComponentId(ComponentIdentity designComponentUniqueId);

        /// <summary>
        /// Gets the item for design component id.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="designComponentUniqueId">The design component unique id.</param>
        IDesignComponentSolutionItem GetItemForDesignComponentId(IProject project, ComponentIdentity designComponentUniqueId);
        

        #region Project
        /// <summary>
        /// Notifies the project status.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="started">if set to <c>true</c> [started].</param>
        /// <param name="attachDebugger">if set to <c>true</c> [attach debugger].</param>
        void NotifyProjectStatus(IProject project, bool started, bool attachDebugger);
        #endregion Project

        #region Solution Items
        /// <summary>
        /// Notifies the solution item added.
        /// </summary>
        /// <param name="solutionItem">The solution item.</param>
        void NotifySolutionItemAdded(ISolutionItem solutionItem);

        /// <summary>
        /// Notifies the can delete solution item.
        /// </summary>
        /// <param name="solutionItem">The solution item.</param>
        /// <remarks>Returns false if any handler sets the Cancelled property and its returned true.</remarks>
        bool NotifyCanDeleteSolutionItem(ISolutionItem solutionItem);

        /// <summary>
        /// Notifies the solution item deleted.
        /// </summary>
        /// <param name="solutionItem">The solution item.</param>
        void NotifySolutionItemDeleted(ISolutionItem solutionItem);

        /// <summary>
        /// Notifies the solution item deleted.
        /// </summary>
        /// <param name="parentSolutionItem">The parent solution item.</param>
        /// <param name="solutionItem">The solution item.</param>
        void NotifySolutionChildItemDeleted(ISolutionItem parentSolutionItem, ISolutionItem solutionItem);

        /// <summary>
        /// Notifies the solution items adding.
        /// </summary>
        /// <remarks>Only called in Deserialization for now (during SolutionLoaded event).  
        /// Used to disable event handlers from consubject classes during loading 
        /// of solution (see IDesignComponentSolutionItem_OnModified solution item).</remarks>
        void NotifySolutionItemsAdding();

        /// <summary>
        /// Notifies the solution items added.
        /// </summary>
        void NotifySolutionItemsAdded();
        #endregion Solution Items

        #region Events

        /// <summary>
        /// Occurs when a solution is opening.
        /// </summary>
        event EventHandler SolutionOpening;
        /// <summary>
        /// Occurs when [solution opened].
        /// </summary>
        event EventHandler SolutionOpened;
        /// <summary>
        /// Occurs when [solution loaded].
        /// </summary>
        event EventHandler SolutionLoaded;
        /// <summary>
        /// Occurs when [solution closing].
        /// </summary>
        event CancelEventHandler SolutionClosing;
        /// <summary>
        /// Occurs when [solution ready to close].
        /// </summary>
        event EventHandler SolutionReadyToClose;
        /// <summary>
        /// Occurs when a solution is closed.
        /// </summary>
        event EventHandler SolutionClosed;

        /// <summary>
        /// Occurs when [solution changed].
        /// </summary>
        event EventHandler SolutionChanged;

        /// <summary>
        /// Occurs when a project has been added to a solution.
        /// </summary>
        event ProjectEventHandler ProjectAdded;
        /// <summary>
        /// Occurs when [project removing].
        /// </summary>
        event ProjectCancelEventHandler ProjectRemoving;
        /// <summary>
        /// Occurs when [project removed].
        /// </summary>
        event ProjectEventHandler ProjectRemoved;

        /// <summary>
        /// Occurs when [project opened].
        /// </summary>
        event ProjectEventHandler ProjectOpened;
        /// <summary>
        /// Occurs when [project renamed].
        /// </summary>
        event ProjectRenameEventHandler ProjectRenamed;

        /// <summary>
        /// Occurs when [solution item added].
        /// </summary>
        event SolutionItemEventHandler SolutionItemAdded;

        /// <summary>
        /// Occurs when [solution item removing].
        /// </summary>
        event SolutionItemCancelEventHandler SolutionItemRemoving;
        /// <summary>
        /// Occurs when [solution item removed].
        /// </summary>
        event SolutionItemEventHandler SolutionItemRemoved;
        /// <summary>
        /// Occurs when [solution child item removed].
        /// </summary>
        event SolutionChildItemEventHandler SolutionChildItemRemoved;

        /// <summary>
        /// Occurs when [solution items adding].
        /// </summary>
        event EventHandler SolutionItemsAdding;
        /// <summary>
        /// Occurs when [solution items added].
        /// </summary>
        event EventHandler SolutionItemsAdded;

        /// <summary>
        /// Occurs when [project running].
        /// </summary>
        event ProjectRunningEventHandler ProjectRunning;
        /// <summary>
        /// Occurs when [project stopped].
        /// </summary>
        event ProjectEventHandler ProjectStopped;
        #endregion Events


        /// <summary>
        /// Locks this instance.
        /// </summary>
		void Lock();
        /// <summary>
        /// Unlocks this instance.
        /// </summary>
		void Unlock();

        /// <summary>
        /// Gets the most recently used solution.
        /// </summary>
		string GetMostRecentlyUsed();
	}

    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ProjectCancelEventArgs"/> instance containing the event data.</param>
    public delegate void ProjectCancelEventHandler(object sender, ProjectCancelEventArgs e);

    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ProjectEventArgs"/> instance containing the event data.</param>
    public delegate void ProjectEventHandler(object sender, ProjectEventArgs e);

    /// <remarks>
    ///     <para>Used as for GetProperty in IProject.</para>
    /// </remarks>
    public enum ProjectProperty : byte
    {
        // * Folders
        PropertiesFolder,
        /// <summary>
        /// The four folder members line up with IFolderSolutionItem's IsPropertiesFolder,
        /// IsExpressTranslatorsFolder, IsExtensionsFolder and IsPublicAutomationsFolder. Values are
        /// implicit: PropertiesFolder 0 through PublicAutomationsFolder 3.
        /// </summary>
        ExpressTranslatorsFolder,
        ExtensionsFolder,
        PublicAutomationsFolder,

        // * Project
        TargetFramework,
        /// <summary>
        /// TargetFramework is 4 and TargetFrameworkMoniker is 5. They are two different strings for
        /// the same framework, so pick the member whose format the consumer expects.
        /// </summary>
        TargetFrameworkMoniker,
        /// <summary>
        /// The project members run from TargetFramework 4 to RelativeIntermediateOutputPath 14,
        /// well inside the byte range. New members go at the end so the values already stored or
        /// compared stay the same.
        /// </summary>
        AssemblyName,
        Namespace,
        /// <summary>
        /// GetProperty returns every property as a string, so Guid and DebugSymbols come back as
        /// text and callers must parse them.
        /// </summary>
        Guid,
        OutputPath,
        DeployToFolder,
        Path,
        DebugSymbols,
        IntermediateOutputPath,
        /// <summary>
        /// This is the relative form of IntermediateOutputPath (13). Take the absolute member when
        /// a file system path is needed.
        /// </summary>
        RelativeIntermediateOutputPath
    }

    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ProjectRenameEventArgs"/> instance containing the event data.</param>
    public delegate void ProjectRenameEventHandler(object sender, ProjectRenameEventArgs e);

    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ProjectRunningEventArgs"/> instance containing the event data.</param>
    public delegate void ProjectRunningEventHandler(object sender, ProjectRunningEventArgs e);

    /// <summary>
    /// Types of references that a Solution item can have.
    /// </summary>
    public enum ReferenceType
    {
        /// <summary>
        /// A reference to a .Net framework assembly
        /// </summary>
        Assembly,
    
        /// <summary>
        /// A reference to another RaltaRix managed project.
        /// </summary>
        Project
    }

    /// <summary>
    /// Defines if an item is to be run (i.e During a project reload) at design time.
    /// </summary>
    public enum RunAction
    {
        /// <summary>
        /// Run This Item.
        /// </summary>
        Run,

        /// <summary>
        /// Do Not  Run This Item.
        /// </summary>
        DoNotRun
    }

    /// <summary>
    /// Determines how the system should handle a save during a close operation.
    /// </summary>
    /// <seealso cref="ISolutionItem.Close()"/> 
    public enum SaveChanges
    {
        /// <summary>
        /// Prompt the user for confirmation.
        /// </summary>
        Prompt,
        /// <summary>
        /// Save changes without prompting the user.
        /// </summary>
        Yes,
        /// <summary>
        /// Do not save changes.  Discard any changes and close the item down.
        /// </summary>
        No
    }

    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="SolutionChildItemEventArgs"/> instance containing the event data.</param>
    public delegate void SolutionChildItemEventHandler(object sender, SolutionChildItemEventArgs e);

    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="SolutionItemCancelEventArgs"/> instance containing the event data.</param>
    public delegate void SolutionItemCancelEventHandler(object sender, SolutionItemCancelEventArgs e);

    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="SolutionItemEventArgs"/> instance containing the event data.</param>
    public delegate void SolutionItemEventHandler(object sender, SolutionItemEventArgs e);

    ///<summary>
    /// Defines the types of solution item names (used in methods where we search for item).
    ///</summary>
    /// <seealso cref="RaltaRix.Solution.ISolutionItemCollection.Contains(string,SolutionItemNameType)"/>
    public enum SolutionItemNameType
    {
        /// <summary>
        /// The solution items name;
        /// </summary>    
		Name,
        
        /// <summary>
        /// The solution items associated file name;
        /// </summary>
		FileName
	}

    /// <summary>
    /// Defines the current state of the ISolution interlance
    /// </summary>
    public enum SolutionState
    {
        /// <summary>
        /// Closed is 0, the default, so a SolutionState that was never assigned reads as Closed.
        /// </summary>
        Closed,
        /// <summary>
        /// Opening corresponds to the time covered by ISolutionService.SolutionOpening, before
        /// SolutionOpened fires.
        /// </summary>
        Opening,
        Opened,
        /// <summary>
        /// Closing corresponds to the time covered by the cancelable SolutionClosing event. A
        /// handler that cancels can leave the solution open, so callers should not assume Closed
        /// follows Closing.
        /// </summary>
        Closing
    }
}

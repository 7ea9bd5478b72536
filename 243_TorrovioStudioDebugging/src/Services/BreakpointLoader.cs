/*
 * Reads and writes the project's breakpoint list in a file named project.pBreakpoints kept beside
 * the project file. Load returns an empty list when that file is absent. Otherwise the persistence
 * service supplies the stored text and the serializer turns it into BreakpointInfo objects. Save
 * hands the list straight to the persistence service at the same path.
 */
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Automation.Debugging;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Studio.Debugging.Services
{
    /// <summary>
    /// Transient, so each request gets a new loader; it keeps no state beyond the injected
    /// services, so instances are interchangeable.
    /// </summary>
    [Service(typeof(IBreakpointLoader), ServiceType.Transient, SupportedContainers.Studio)]
    public class BreakpointLoader : IBreakpointLoader
    {
        private readonly IPersistenceService mPersistenceService;

        private readonly ISerializerService mSerializerService;

        private readonly IProjectInformationService mProjectInformationService;

        private readonly IFileService mFileService;

        private readonly ILogger mLogger;

        protected internal const string BREAKPOINT_FILE = "project.pBreakpoints";

        public BreakpointLoader(IPersistenceService persistenceService, ISerializerService serializerService, IProjectInformationService projectInformationService, IFileService fileService, ILogger logger)
        {
            mPersistenceService = persistenceService;
            mSerializerService = serializerService;
            mProjectInformationService = projectInformationService;
            mFileService = fileService;
            mLogger = logger;
        }

        /// <summary>
        /// A missing file is a normal case, not an error: it is logged at information level and
        /// gives an empty, modifiable list, so a project with no breakpoints yet loads cleanly.
        /// </summary>
        public IEnumerable<BreakpointInfo> Load()
        {
            string path = GetBreakpointsFilePath();
            if (!mFileService.FileExists(path))
            {
                mLogger.LogInformation<BreakpointLoader>(StudioLoggerConsts.DEBUGGING, "User breakpoint file does not exist. Loading no breakpoints.  File: '" + path + "'");
                return new List<BreakpointInfo>();
            }
            string objectInstance = mPersistenceService.Load(path);
            return mSerializerService.Deserialize<List<BreakpointInfo>>(objectInstance);
        }

        public void Save(IEnumerable<BreakpointInfo> breakpoints)
        {
            // A null list is rejected here, before any path is built or the persistence service is
            // called.
            if (breakpoints == null)
            {
                throw new ArgumentNullException("breakpoints");
            }
            mPersistenceService.Save(GetBreakpointsFilePath(), breakpoints);
        }

        /// <summary>
        /// The file sits in the project file's directory; for a ProjectPath of work/app.proj this
        /// gives work/project.pBreakpoints.
        /// </summary>
        private string GetBreakpointsFilePath()
        {
            return Path.Combine(Path.GetDirectoryName(mProjectInformationService.ProjectPath), "project.pBreakpoints");
        }
    }
}

/*
 * Finds design files in the workspace index that share an id, excluding asset items, and reports
 * violation 181 once for every file in each shared-id group. projectAnalysisInfo is only
 * null-checked, because the files come from the workspace index service rather than from that
 * argument.
 */
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>Analyzes project files for duplicate IDs and ignores asset items</summary>
    [Service(typeof(IDuplicateIdAnalyzer), SupportedContainers = SupportedContainers.Shell)]
    [Violation("181", ViolationSeverity.Error, "Duplicate ID", "Design component has the same ID as another component", "Runtime", isGlobal: true)]
    public class DuplicateIdAnalyzer : BaseProjectAnalyzer, IDuplicateIdAnalyzer
    {
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAssetManager mAssetManager;

        /// <summary>Initializes a new instance of the DuplicateIdAnalyzer class</summary>
        public DuplicateIdAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IWorkspaceIndexService workspaceIndexService, IAssetManager assetManager)
            : base(analyzerManager, violationFactory)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mAssetManager = assetManager;
        }

        /// <summary>Analyzes the workspace files and returns files that have duplicate IDs in the form of a collection of Violation</summary>
        public override IEnumerable<Violation> Analyze(ProjectAnalysisInfo projectAnalysisInfo)
        {
            if (projectAnalysisInfo == null)
                throw new ArgumentNullException(nameof(projectAnalysisInfo));

            var violations = new List<Violation>();

            // Records ids that have already been reported, so that each group of files with a
            // shared id produces violations only once.
            var duplicateIds = new List<string>();
            // ToList runs the filter, including the asset checks, a single time. The inner queries
            // then scan this fixed list.
            var files = mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == DesignerType.Design && !mAssetManager.IsAssetItem(new ComponentIdentity(f.Id))).ToList();
            foreach (FileInformation file in files)
            {
                // Later members of an already reported group are skipped here, which prevents
                // their violations from being added twice.
                if (duplicateIds.Contains(file.Id))
                    continue;

                //Check whether another file has the current id
                if (files.Any(f => f != file && f.Id == file.Id))
                {
                    duplicateIds.Add(file.Id);

                    //Since there are at least 2 files with the current id, create a violation for each file that has the id
                    foreach (FileInformation projectFile in files.Where(f => f.Id == file.Id))
                    {
                        // Each violation carries its own file path and the shared id, so every
                        // copy of the id can be located.
                        Violation violation = ViolationFactory.CreateViolation("181", projectFile.Path, new ComponentIdentity(projectFile.Id), "Design component has the same ID as another component");
                        violations.Add(violation);
                    }
                }
            }

            return violations;
        }
    }
}

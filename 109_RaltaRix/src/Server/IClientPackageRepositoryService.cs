/*
 * Client-side package repository. It lists the packages assigned to the user, picks one to run,
 * downloads or verifies its file, and removes cached package files. GetAssignedPackages returns a
 * list plus an offline flag, whose types match the parameters of PickPackageToRun. The same list
 * type is what CleanupCachedPackageFiles takes.
 */
using System.Collections.Generic;

using Torrovio.RaltaRix.Configuration;

namespace RaltaRix.Server
{
    public interface IClientPackageRepositoryService
    {
        /// <summary>
        /// The bool-returning download and verify methods hand the resulting package file name back
        /// through an out parameter.
        /// </summary>
        bool GetUserPackage(IPackageAssignment packageAssignment, out string packageFileName);
        bool GetUserPackage(string downloadDirectory, IPackageAssignment assignment, out string packageFileName);
        /// <summary>
        /// Verification starts from an assignment JSON string and returns both the file name and
        /// the parsed IPackageAssignment.
        /// </summary>
        bool VerifyUserPackage(string assignmentJson, out string packageFileName, out IPackageAssignment packageAssignment);
        IPackageAssignment GetPackageToRun();
        IPackageAssignment PickPackageToRun(IList<IPackageAssignment> packageAssignments, bool offline);
        IList<IPackageAssignment> GetAssignedPackages(out bool offline);
        IPackageAssignment CreatePackageAssignment(ServerType server);
        void CleanupCachedPackageFiles(IList<IPackageAssignment> assignmentList);
    }
}

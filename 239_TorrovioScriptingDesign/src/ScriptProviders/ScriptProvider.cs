/*
 * Serves hand-written C# script files that global container files list as dependencies. It is
 * registered as a singleton for the Studio and Designer containers. Every call asks the workspace
 * index again for global containers, ordered longest path first. A script's id is the id of the
 * first container whose directory is a prefix of the script's folder, a backslash, and the last
 * dot-separated part of the script's file name. Ownership, source lookup and the cached script
 * list all rest on this id scheme and on each container's .cs dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using NJsonSchema.CodeGeneration.CSharp;

using RaltaRix.Design;

using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Scripting.Design.ScriptProviders
{
   /// <summary>
   /// This class provides scripts by searching a container's physical file system for dependent scripts.
   /// </summary>
   [Service(typeof(IScriptProvider), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
   public class ScriptProvider : BaseScriptProvider
   {
      private readonly IWorkspaceFileDependencyService mWorkspaceFileDependencyService;
      private readonly IFileSupportService mFileSupportService;
      private readonly IWorkspaceIndexService mWorkspaceIndexService;
      private readonly IFileService mFileService;
      private readonly IWorkspaceContainerService mWorkspaceContainerService;
      private readonly IAssetManager mAssetManager;

      public ScriptProvider(IWorkspaceFileDependencyService workspaceFileDependencyService,
         IFileSupportService fileSupportService,
         IWorkspaceIndexService workspaceIndexService,
         IScriptProviderManager scriptProviderManager,
         IFileService fileService,
         IWorkspaceContainerService workspaceContainerService,
         IAssetManager assetManager) :
         base(scriptProviderManager)
      {
         mWorkspaceFileDependencyService = workspaceFileDependencyService;
         mFileSupportService = fileSupportService;
         mWorkspaceIndexService = workspaceIndexService;
         mFileService = fileService;
         mWorkspaceContainerService = workspaceContainerService;
         mAssetManager = assetManager;
      }

      /// <summary>
      /// The last list built by GetAllScriptInformation. It is reused only when useCache is true
      /// and a list exists.
      /// </summary>
      private IEnumerable<ScriptInfo> mScriptInfos;

      public override bool ModifiesMembers
      {
         get { return true; }
      }

      public override bool AddDeploymentSyntax
      {
         get { return true; }
      }

      public override bool IsAssociatedWithComponent
      {
         get { return true; }
      }

      public override bool OwnsScript(string scriptId)
      {
         if (string.IsNullOrWhiteSpace(scriptId))
            throw new ArgumentNullException(scriptId);

         var globalContainerFileInfos = GetGlobalContainers();

         // A script is owned only if some container lists a .cs dependency whose derived id
         // matches, ignoring case.
         return globalContainerFileInfos.Any(f =>
            mWorkspaceFileDependencyService.GetDependencies(f.Path, ".cs").Any(
               d => scriptId.Equals(GetScriptId(globalContainerFileInfos, d), StringComparison.OrdinalIgnoreCase)));
      }

      public override bool OwnsScriptFile(string filePath)
      {
         if (string.IsNullOrEmpty(filePath))
            throw new ArgumentNullException("filePath");

         // GetScriptId throws when no container directory is a prefix of the file's folder, so
         // such a path raises an exception instead of returning false.
         var scriptId = GetScriptId(filePath);

         return OwnsScript(scriptId);
      }

      public override string GetScriptId(string scriptFilePath)
      {
         if (string.IsNullOrWhiteSpace(scriptFilePath))
            throw new ArgumentNullException("scriptFilePath");

         var globalContainerFileInfos = GetGlobalContainers();

         return GetScriptId(globalContainerFileInfos, scriptFilePath);
      }

      public override string GetSource(string scriptId)
      {
         if (string.IsNullOrWhiteSpace(scriptId))
            throw new ArgumentNullException(scriptId);

         var idInfo = new ComponentIdentity(scriptId);

         // The parent and child parts of the id select the container and the .cs dependency inside
         // it.
         var path = mWorkspaceFileDependencyService.GetDependencyById(idInfo.ParentId.ToString(), idInfo.ChildId.ToString(), ".cs");

         // An unknown dependency and a file that is missing on disk are reported with different
         // exceptions.
         if (string.IsNullOrWhiteSpace(path))
            throw new ApplicationException($"Unable to get file for script. Id: {idInfo}");

         if (!mFileService.FileExists(path))
            throw new FileNotFoundException($"Script file does not exist. ScriptId: {idInfo}", path);

         return mFileService.ReadAllText(path);
      }

      public override IEnumerable<ScriptInfo> GetAllScriptInformation(bool useCache = false)
      {
         if (!useCache || mScriptInfos == null)
         {
            var globalContainerFileInfos = GetGlobalContainers();
            var scriptInfos = new List<ScriptInfo>();

            foreach (var globalContainerFileInfo in globalContainerFileInfos)
            {
               var isAssetItem = mAssetManager.IsAssetItem(globalContainerFileInfo.Path);
               foreach (var scriptPath in mWorkspaceFileDependencyService.GetDependencies(globalContainerFileInfo.Path, ".cs"))
               {
                  // The id is derived against all containers, not only the one being looped over,
                  // by the same rule as the public GetScriptId.
                  var scriptId = GetScriptId(globalContainerFileInfos, scriptPath);
                  var scriptText = mFileService.ReadAllText(scriptPath);

                  // Null when the container has no container file; it is passed on unchanged.
                  var globalContainerId = mWorkspaceContainerService.GetContainerFile(globalContainerFileInfo.Id)?.Id;

                  scriptInfos.Add(new ScriptInfo(scriptId, scriptPath, scriptText, globalContainerId,
                     IsAssociatedWithComponent, isAssetItem));
               }
            }

            mScriptInfos = scriptInfos;
         }

         return mScriptInfos;
      }

      private IEnumerable<FileInformation> GetGlobalContainers()
      {
         // Queried again on every call, so changes to the index are seen without invalidation.
         // Descending path length means the FirstOrDefault in GetScriptId tries longer paths
         // first.
         return mWorkspaceIndexService.GetAllFiles().Where(f =>
                  mFileSupportService.GetFileType(f.Path).In(KnownFileType.GlobalContainer, KnownFileType.AssetGlobalContainer))
                  .OrderByDescending(f => f.Path.Length);
      }

      private string GetScriptId(IEnumerable<FileInformation> globalContainerFileInfos, string scriptFilePath)
      {
         var path = Path.GetDirectoryName(scriptFilePath);

         // This is a case-insensitive string prefix test on directory names.
         var globalContainer = globalContainerFileInfos.FirstOrDefault(f =>
            path.StartsWith(Path.GetDirectoryName(f.Path), StringComparison.OrdinalIgnoreCase));

         if (globalContainer == null)
            throw new ApplicationException("Global Container does not exist: " + scriptFilePath);

         // Only the text after the last dot is kept. Orders.Helper.cs splits into Orders and
         // Helper, so the id ends in Helper.
         var scriptIdParts = Path.GetFileNameWithoutExtension(scriptFilePath).Split('.');
         var scriptFileName = scriptIdParts[scriptIdParts.Length - 1];

         // For example, container id C1 and file Orders.Helper.cs give the id C1\Helper.
         return globalContainer.Id + "\\" + scriptFileName;
      }
   }
}

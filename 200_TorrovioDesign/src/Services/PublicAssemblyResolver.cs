/*
 * Resolves assemblies by simple name from public-assembly folders. It first tries the known
 * PublicAssembliesFolder, then the PUBLIC_ASSEMBLIES subfolder of each asset directory, in the
 * order GetAllAssets returns them. The first "<name>.dll" that exists and loads is returned. A
 * load failure is logged and the search moves on to the next location, and null means nothing was
 * found or loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Core;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services
{
  [Service(typeof(Torrovio.RaltaRix.Services.IPublicAssemblyResolver), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
  public class PublicAssemblyResolver : Torrovio.RaltaRix.Services.IPublicAssemblyResolver
  {
    #region Constructor
    /// <param name="knownFolderService">The known folder service.</param>
    /// <param name="fileService">The file service.</param>
    /// <param name="assemblyLoaderService">The assembly loader service.</param>
    /// <param name="assetManager">The Asset Managers</param>
    /// <param name="logger">The logger.</param>
    public PublicAssemblyResolver(Torrovio.RaltaRix.Services.IKnownFolderService knownFolderService, 
                                   Torrovio.Shared.IFileService fileService,
                                   Torrovio.Core.AssemblyServices.IAssemblyLoaderService assemblyLoaderService,
                                   Torrovio.RaltaRix.Design.IAssetManager assetManager,
                                   Torrovio.Shared.ILogger logger)
    {
      mKnownFolderService = knownFolderService;
      mFileService = fileService;
      mAssemblyLoader = assemblyLoaderService;
      mAssetManager = assetManager;
      mLogger = logger;
    }
    #endregion

    #region IPublicAssemblyResolver Members
    /// <summary>
    /// Resolves the public assembly.
    /// </summary>
    /// <param name="assemblyName">Name of the assembly.</param>
    /// <returns>
    /// The assembly if resolved; otherwise null.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">assemblyName</exception>
    public Assembly ResolveAssembly(AssemblyName assemblyName)
    {
      if (assemblyName == null)
        throw new ArgumentNullException("assemblyName");
      

      // Check first in bin directory
      String path = Path.Combine(mKnownFolderService.PublicAssembliesFolder, assemblyName.Name ?? "");
      // Only the simple name is used; version, culture and key are ignored. For Name "Foo" the
      // file is <folder>\Foo.dll, and a null Name gives just ".dll".
      String file = path + ".dll";

      if (mFileService.FileExists(file))
      {
        try
        {
          // The public folder is loaded by file path, whereas asset folders below are read into
          // bytes and loaded with LoadBytes.
          Torrovio.RaltaRix.Services.IAssembly assembly = mAssemblyLoader.LoadFile(file);

          return assembly.Assembly;
        }
        catch (Exception ex)
        {
          // After the error is logged, control falls through to the asset folders instead of
          // returning, so a broken copy here does not stop the search.
          mLogger.LogError<PublicAssemblyResolver>(StudioLoggerConsts.PROJECT, ex, $"Error loading public assembly: {assemblyName.FullName} from: '{file}'.");
        }
      }

      // Check other paths in assembly search path
      IEnumerable<String> assetMgrDirs = mAssetManager.GetAllAssets();

      foreach (var d in assetMgrDirs)
      {
        String oSpanAssetDir = mAssetManager.GetAssetDirectory(d);
        // For asset A, the candidate is <directory of A>\<PUBLIC_ASSEMBLIES>\<name>.dll.
        String pAssetDir = Path.Combine(oSpanAssetDir, KnownFolderConsts.PUBLIC_ASSEMBLIES);

        path = Path.Combine(pAssetDir, assemblyName.Name ?? "");
        file = path + ".dll";

        if (mFileService.FileExists(file))
        {
          try
          {
            Byte[] data = mFileService.ReadAllBytes(file);
            Torrovio.RaltaRix.Services.IAssembly loadedAssembly = mAssemblyLoader.LoadBytes(data);

            return loadedAssembly.Assembly;
          }
          catch (Exception ex)
          {
            // After the error is logged, the loop continues with the next asset directory.
            mLogger.LogError<PublicAssemblyResolver>(StudioLoggerConsts.PROJECT, ex, $"Error loading public assembly: {assemblyName.FullName} from: '{file}'.");
          }
        }
      }

      // Null tells the caller that no location held a loadable file with this name.
      return null;
    }
    #endregion

    #region Private Fields
    private readonly Torrovio.RaltaRix.Services.IKnownFolderService mKnownFolderService;
    private readonly Torrovio.Shared.IFileService mFileService;
    private readonly Torrovio.Core.AssemblyServices.IAssemblyLoaderService mAssemblyLoader;
    private readonly Torrovio.RaltaRix.Design.IAssetManager mAssetManager;
    private readonly Torrovio.Shared.ILogger mLogger;
    #endregion
  }
}

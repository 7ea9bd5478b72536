/*
 * Makes sure a per-user copy of a manifest exists by copying the master file from the application
 * directory into the user directory when the user copy is missing. An existing user copy is never
 * overwritten. A missing master or a failed copy is traced or published rather than thrown, so
 * callers carry on even when no copy is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RaltaRix.Diagnostics;

namespace RaltaRix.TypeManagement
{
    public static class ManifestHelper
    {
        public static void CreateEditableCopy(string filename)
        {
            // Path.Combine returns filename unchanged when it is already rooted, so a full path
            // also works here.
            FileInfo manifestFile = new FileInfo(Path.Combine(EnvironmentProperties.UserPath, filename));
            if (!manifestFile.Exists)
            {
                Diagnostic.TraceVerbose(TraceCategory.MANIFEST, "Manifest file not found at '" + manifestFile.FullName + "'.");
                FileInfo masterManifestFile = new FileInfo(Path.Combine(EnvironmentProperties.ApplicationPath, filename));
                if (masterManifestFile.Exists)
                {
                    try
                    {
                        // CopyTo does not overwrite, so an exception is raised if the target
                        // exists by now or cannot be written; the catch below handles it.
                        masterManifestFile.CopyTo(manifestFile.FullName);
                        Diagnostic.TraceInfo(TraceCategory.MANIFEST, $"Copied manifest file from '{masterManifestFile.FullName}' to '{manifestFile.FullName}'.");
                    }
                    catch (Exception ex)
                    {
                        Diagnostic.TraceError(TraceCategory.MANIFEST, $"Failed to copy manifest file from '{masterManifestFile.FullName}' to '{manifestFile.FullName}'.");
                        RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                    }
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.MANIFEST, "Could not copy manifest file to configuration directory due to manifest file was not found at path '" + masterManifestFile.FullName + "'.");
                }
            }
        }
    }
} // End of namespace RaltaRix.TypeManagement

/*
 * Loads the ghost database through a data loader and rebuilds the shared GhostList from it.
 * InitializeGhostList clears GhostList and loads a GhostListWithChecksum. It then copies the
 * adapter checksums, version and hashing algorithm into GhostList and XrayHash. Before that,
 * FixGhostReferences swaps the id-only placeholders left by deserialization for the matching
 * deserialized ghosts, registers every non-root ghost in GhostList, and moves the id generator
 * past the largest loaded id.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Torrovio.Xray.Cryptography;
using Torrovio.Xray.DataLoaders;

namespace Torrovio.Xray
{
    public class GhostListJsonUtility
    {
        public static List<Ghost> InitializeGhostList<V>(IDataLoader<GhostListWithChecksum, V> dataLoader, V source)
        {
            // Same as the overload below with no framework services, so every loaded ghost gets a
            // null FrameworkServices.
            return InitializeGhostList<V>(null, dataLoader, source);
        }

        public static List<Ghost> InitializeGhostList<V>(IFrameworkServices frameworkServices, IDataLoader<GhostListWithChecksum, V> dataLoader, V source)
        {
            // Clearing first means a failed or empty load leaves GhostList empty rather than
            // holding ghosts from an earlier load.
            GhostList.Clear();

            var ghostListWithChecksum = dataLoader.LoadData(source); 

            if (ghostListWithChecksum != null)
            {
                FixGhostReferences(ghostListWithChecksum.Database, frameworkServices);
                
                GhostList.AdapterChecksums = ghostListWithChecksum.AdapterChecksums;
                GhostList.Version = ghostListWithChecksum.Version;

                XrayHash.HashingAlgorithm = ghostListWithChecksum.HashingAlgorithm;

                return ghostListWithChecksum.Database;
            }
            else
            {
                // With nothing loaded, the version falls back to 1 and the caller gets null.
                GhostList.Version = 1u;
            }

            return null;
        }

        /// <summary>
        /// Ensures we don't have any null references and that the
        /// next free id is more than any deserialized ghost
        /// </summary>
        /// <param name="ghosts">the deserialized ghosts</param>
        /// <param name="frameworkServices">the framework services to attach to each ghost</param>
        private static void FixGhostReferences(List<Ghost> ghosts, IFrameworkServices frameworkServices)
        {
            if (ghosts == null || ghosts.Count <= 0)
            {
                return;
            }
 
            foreach (var ghost in ghosts)
            {
                ghost.FrameworkServices = frameworkServices;
                FixGhostReferences(ghosts, ghost);
            }

            // Fix the next id generator - we want to do this as it is
            // possible that the next id will be
            // less than a deserialized ghost and could lead to an overlapping id
            int nextId = ghosts.Max(g => g.TorrovioId);

            // Example: ids 1, 1004 and 1010 pass 1010 on; a list whose largest id is the root id 1
            // skips the call.
            if (nextId != TorrovioIdGenerator.RootId)
            {
                Ghost.InitializeTorrovioId(nextId);
            }
        }

        private static void FixGhostReferences(List<Ghost> ghosts, Ghost ghost)
        {
            // Parent must be first
            if (!ghost.Parent.IsInitialized && ghost.TorrovioId != Ghost.RootGhost.TorrovioId)
            {
                // List.Find gives null when no loaded ghost has the parent's id.
                ghost.Parent = ghosts.Find(deserializedGhost => deserializedGhost.TorrovioId == ghost.Parent.TorrovioId);
            }

            var children = ghost.Children;
            if (children != null)
            {
                var childCount = children.Count;
                for (var i = 0; i < childCount; ++i)
                {
                    // Each child may be a temporary ghost made by a converter; it is swapped for
                    // the loaded instance with the same id, or null if none matches.
                    children[i] = ghosts.Find(deserializedGhost => deserializedGhost.TorrovioId == children[i].TorrovioId);
                }
            }

            var graph = ghost.Graph;
            if (graph != null)
            {
                // Select is lazy, so the trailing ToList forces it to run; the list is discarded
                // and the only effect is reassigning each vertex's Ghost.
                graph.Vertices.Select(
                        vertex =>
                        {
                            vertex.Ghost =
                                ghosts.Find(deserializedGhost => deserializedGhost.TorrovioId == vertex.Ghost?.TorrovioId);

                            return vertex;
                        }).ToList();
            }

            // Add the ghost to GhostList
            if (ghost.TorrovioId != Ghost.RootGhost.TorrovioId)
            {
                // The root ghost is never added to GhostList.
                GhostList.AddGhost(ghost);
            }
        }
    }
}

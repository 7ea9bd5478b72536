using System;
using System.Collections.Generic;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.Cryptography;

namespace Torrovio.Xray.DotNet
{
    /// <summary>
    /// The Xray-vision side of a .NET framework broker (called by the WinForms broker's WinformsBrokerMain, the WPF
    /// broker's WpfBrokerMain and FrameworkBrokerBase, and the .NET platform broker's BrokerMain). The broker reports
    /// the target's forms and controls as they load, change and go; XrayMain keeps a ghost a control (a <see cref="Ghost"/>, held in
    /// <see cref="GhostList"/>), whose attributes are the cached attribute values, and saves the ghosts as the
    /// master's identification database.
    /// </summary>
    public static class XrayMain
    {
        private static readonly object sLock = new object();
        private static IFrameworkServices sFrameworkServices;

        /// <summary>True once a framework initialized control identification with a master.</summary>
        public static bool XrayInitialized { get; private set; }

        /// <summary>The Xray master the ghosts are loaded from and saved to.</summary>
        public static XrayMaster XrayMaster { get; private set; }

        /// <summary>The operation modes of the frameworks initialized (or-ed together).</summary>
        public static XrayOperationModes OperationModes { get; private set; }

        /// <summary>Runtime statistics of the ghosts.</summary>
        public static Statistics Statistics => Statistics.Instance;

        /// <summary>
        /// Installs the framework's type attribute dictionary from the master and, the first time, loads the master's
        /// ghost database (the staging one when the application wrote one since).
        /// </summary>
        public static void InitializeControlIdentification(IFrameworkServices frameworkServices, XrayMaster xrayMaster)
        {
            if (frameworkServices == null || xrayMaster == null)
            {
                return;
            }

            lock (sLock)
            {
                OperationModes |= frameworkServices.XrayOperationModes;

                var tadLoader = new LayeredFileDataLoader<TypeAttributeDictionary>(xrayMaster.XrayContentService);
                if (tadLoader.DataExists(xrayMaster.TypeAttributeDictionaryFile))
                {
                    UnifiedTypeAttributeDictionary.InitializeFrameworkTad(frameworkServices, tadLoader, xrayMaster.TypeAttributeDictionaryFile);
                }

                if (XrayInitialized)
                {
                    return;
                }

                XrayMaster = xrayMaster;
                sFrameworkServices = frameworkServices;

                var dbLoader = new FileDataLoader<GhostListWithChecksum>(xrayMaster.XrayContentService);
                string database = dbLoader.DataExists(xrayMaster.StagingObjectIdentificationDatabaseFile)
                    ? xrayMaster.StagingObjectIdentificationDatabaseFile
                    : xrayMaster.ObjectIdentificationDatabaseFile;
                if (dbLoader.DataExists(database))
                {
                    List<Ghost> ghosts = GhostListJsonUtility.InitializeGhostList(frameworkServices, dbLoader, database);
                    foreach (Ghost ghost in ghosts ?? new List<Ghost>())
                    {
                        if (ghost.TorrovioId != TorrovioIdGenerator.RootId && GhostList.GetGhost((long)ghost.TorrovioId) == null)
                        {
                            GhostList.AddGhost(ghost.Parent ?? Ghost.RootGhost, ghost);
                        }
                    }
                }

                XrayInitialized = true;
            }
        }

        /// <summary>True if the control has a ghost.</summary>
        public static bool GhostExists(object control)
        {
            return control != null && GhostList.GetGhost(control) != null;
        }

        /// <summary>The ghost of the control, or null.</summary>
        public static Ghost GetGhost(object control)
        {
            return control == null ? null : GhostList.GetGhost(control);
        }

        /// <summary>The TorrovioId of the control's ghost, or the invalid id when it has none.</summary>
        public static int GetTorrovioId(object control)
        {
            return GetGhost(control)?.TorrovioId ?? TorrovioIdGenerator.InvalidId;
        }

        /// <summary>
        /// True if an attribute value is a control: the text of a control that has a ghost (the attribute graph then
        /// puts the control's reference in its path instead of that text).
        /// </summary>
        public static bool IsUIControl(string attributeValue)
        {
            return FindGhostOfControlText(attributeValue) != null;
        }

        /// <summary>The reference of the control an attribute value names: its ghost's TorrovioId, kept across runs.</summary>
        public static string GetControlReference(string attributeValue)
        {
            Ghost ghost = FindGhostOfControlText(attributeValue);
            return ghost == null ? attributeValue : "TorrovioId:" + ghost.TorrovioId;
        }

        private static Ghost FindGhostOfControlText(string attributeValue)
        {
            if (string.IsNullOrEmpty(attributeValue))
            {
                return null;
            }

            return GhostList.GetAllGhosts().Find(g => g.Instance != null && attributeValue.Equals(g.Instance.ToString()));
        }

        /// <summary>The value cached for the attribute in the control's ghost.</summary>
        public static bool TryGetCachedAttributeValue(object control, string attributeName, out string value)
        {
            value = null;
            Ghost ghost = GetGhost(control);
            return ghost != null && !string.IsNullOrEmpty(attributeName) && ghost.GetAttributeValue(attributeName, out value);
        }

        /// <summary>
        /// An attribute of the control changed: an attribute whose value changes no longer identifies the control,
        /// so the ghost eliminates it (see <see cref="Ghost.SetAttributeValue"/>).
        /// </summary>
        public static void AttributeChanged(object control, string attributeName, object newValue, IFrameworkServices frameworkServices)
        {
            Ghost ghost = GetGhost(control);
            if (ghost == null || newValue == null)
            {
                return;
            }

            lock (sLock)
            {
                if (ghost.SetAttributeValue(attributeName, newValue, frameworkServices))
                {
                    Statistics.TotalAttributeEliminations++;
                    frameworkServices?.NotifyXrayEvent(XrayEventIpcMessageTypes.AttributeEliminated,
                        $"Control={ghost}, Attribute={attributeName}", System.Diagnostics.TraceLevel.Info);
                }
            }
        }

        /// <summary>A top-level form loaded: it and its controls (those of the base type) get their ghosts.</summary>
        public static void FormLoaded(object form, Type baseType, IFrameworkServices frameworkServices)
        {
            AddControl(null, form, baseType, frameworkServices);
        }

        /// <summary>A control was added to a parent: it and its children get their ghosts.</summary>
        public static void ControlAdded(object parent, object control, IFrameworkServices frameworkServices)
        {
            AddControl(parent, control, null, frameworkServices);
        }

        /// <summary>A form closed: its instance leaves its ghost; on the last one the database is saved.</summary>
        public static void FormClosed(object form, bool saveDatabase, IFrameworkServices frameworkServices)
        {
            ControlRemoved(form, true, frameworkServices);
            if (saveDatabase)
            {
                SaveGhostDatabase();
            }
        }

        /// <summary>
        /// A control was removed: its instance (and, when it is disposed, those of its children) leaves its ghost;
        /// the ghost stays, to identify the control when it comes again.
        /// </summary>
        public static void ControlRemoved(object control, bool disposing, IFrameworkServices frameworkServices)
        {
            Ghost ghost = GetGhost(control);
            if (ghost == null)
            {
                return;
            }

            lock (sLock)
            {
                if (disposing)
                {
                    foreach (Ghost child in GhostList.GetChildren(ghost))
                    {
                        if (child.Instance != null)
                        {
                            ControlRemoved(child.Instance, true, frameworkServices);
                        }
                    }
                }

                ghost.RemoveInstance(control);
            }
        }

        /// <summary>The control suspended its layout: its ghost waits until the layout resumes.</summary>
        public static void SuspendLayout(object control, IFrameworkServices frameworkServices)
        {
            Ghost ghost = GetGhost(control);
            if (ghost != null)
            {
                ghost.Suspended = true;
            }
        }

        /// <summary>
        /// The control laid out; when its layout is no longer suspended, the children it got meanwhile get their ghosts.
        /// </summary>
        public static void ResumeLayout(object control, bool isLayoutSuspended, IFrameworkServices frameworkServices)
        {
            Ghost ghost = GetGhost(control);
            if (ghost == null || isLayoutSuspended)
            {
                return;
            }

            ghost.Suspended = false;
            AddChildren(control, null, frameworkServices);
        }

        /// <summary>Records the target type name the translator gives the control.</summary>
        public static void AssignTargetTypeName(object control, string targetTypeName)
        {
            Ghost ghost = GetGhost(control);
            if (ghost != null && targetTypeName != null)
            {
                ghost.TargetTypeName = targetTypeName;
            }
        }

        /// <summary>Saves the ghosts to the master's database (only in a mode that updates it).</summary>
        public static void SaveGhostDatabase()
        {
            lock (sLock)
            {
                if (XrayMaster == null || !OperationModes.IsSet(XrayOperationModes.DatabaseUpdate))
                {
                    return;
                }

                var data = new GhostListWithChecksum
                {
                    Database = GhostList.GetAllGhosts().FindAll(g => !GhostList.IsRoot(g)),
                    AdapterChecksums = GhostList.AdapterChecksums,
                    Version = GhostList.CURRENT_VERSION,
                    HashingAlgorithm = XrayHash.HashingAlgorithm
                };
                XrayMaster.CreateXrayPath(XrayMaster.XrayContentService, true);
                string database = sFrameworkServices != null && sFrameworkServices.InDesign
                    ? XrayMaster.ObjectIdentificationDatabaseFile
                    : XrayMaster.StagingObjectIdentificationDatabaseFile;
                new FileDataLoader<GhostListWithChecksum>(XrayMaster.XrayContentService).SaveData(data, database);
            }
        }

        /// <summary>Saves the ghosts with the checksum of the adapter they were learnt with.</summary>
        public static void SaveGhostDatabase(string adapterId, string checksum)
        {
            if (!string.IsNullOrEmpty(adapterId))
            {
                GhostList.AdapterChecksums[adapterId] = checksum;
            }

            SaveGhostDatabase();
        }

        private static void AddControl(object parent, object control, Type baseType, IFrameworkServices frameworkServices)
        {
            if (!XrayInitialized || control == null || frameworkServices == null
                || UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(frameworkServices) == null
                || (baseType != null && !baseType.IsInstanceOfType(control)))
            {
                return;
            }

            lock (sLock)
            {
                Ghost parentGhost = parent == null ? Ghost.RootGhost : GetGhost(parent);
                if (parentGhost == null || parentGhost.Suspended)
                {
                    return;
                }

                if (!GhostExists(control))
                {
                    // A ghost of the database without an instance, with the same container identifier, is this control.
                    string identifier = frameworkServices.GetContainerUniqueIdentifier(control);
                    Ghost known = string.IsNullOrEmpty(identifier) ? null : GhostList.GetGhost(parentGhost, identifier);
                    if (known != null && !known.HasInstance)
                    {
                        known.AssignInstance(control);
                    }
                    else
                    {
                        Ghost.CreateGhost(parentGhost, control, parentGhost.ContainerChildBehavior == ContainerChildBehavior.Dynamic, frameworkServices);
                        Statistics.TotalNewGhosts++;
                    }
                }

                AddChildren(control, baseType, frameworkServices);
            }
        }

        private static void AddChildren(object control, Type baseType, IFrameworkServices frameworkServices)
        {
            if (!frameworkServices.HasChildControls(control))
            {
                return;
            }

            foreach (object child in frameworkServices.GetChildControls(control) ?? new object[0])
            {
                AddControl(control, child, baseType, frameworkServices);
            }
        }
    }
}

namespace Torrovio.Xray.DotNet.IdentificationTechniques
{
    /// <summary>
    /// Shared part of the identification techniques the factory creates: name, enabled state
    /// and the assignment of a found ghost to the instance.
    /// </summary>
    public abstract class IdentificationTechniqueBase : IIdentificationTechnique
    {
        protected IdentificationTechniqueBase(XrayTechniqueConfig techniqueConfig, string name)
        {
            Name = techniqueConfig?.Name ?? name;
            Enabled = techniqueConfig?.Enabled ?? true;
        }

        public string Name { get; }

        public bool Enabled { get; set; }

        /// <summary>Order of <see cref="IdentificationTechniqueConstants.Techniques"/>.</summary>
        public int DefaultPriority => IdentificationTechniqueConstants.Techniques.IndexOf(Name);

        public abstract Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName);

        /// <summary>
        /// Assigns the instance to the found ghost when the instance fits it; a ghost that already
        /// holds another instance takes this one as a clone.
        /// </summary>
        /// <returns>The ghost, or null when the instance does not fit it.</returns>
        protected Ghost Assign(Ghost ghost, object instance, IFrameworkServices frameworkServices, XrayTechniqueEnum technique, string callingEventName)
        {
            if (ghost == null)
            {
                return null;
            }

            if (ghost.InstanceAssigned(instance))
            {
                return ghost;
            }

            if (!frameworkServices.IsCompatible(ghost, instance))
            {
                return null;
            }

            bool clone = ghost.HasInstance;
            ghost.AssignInstance(instance);
            ghost.XrayTechniqueUsed = technique;
            ghost.TorrovioIdAssignment = clone ? Name + " Clone" : Name;
            CountAssignment(ghost, clone);

            frameworkServices.NotifyXrayEvent(callingEventName,
                $"Control={frameworkServices.ObjectToString(instance)}, {ghost} identified by {ghost.TorrovioIdAssignment}",
                System.Diagnostics.TraceLevel.Verbose);
            return ghost;
        }

        /// <summary>Counts the assignment in the ghost's statistics of this technique.</summary>
        protected abstract void CountAssignment(Ghost ghost, bool clone);
    }
}

/*
 * Declares the identification techniques Xray knows and the contract each technique implements to
 * map a framework instance to a Ghost under a given parent.
 */
using System;

namespace Torrovio.Xray
{
    public delegate object GetValueDelegate();

    /// <summary>
    /// A specific identify technique supported by designer and service.
    /// </summary>
    [Serializable]
    public enum XrayTechniqueEnum
    {
        /// <summary>
        /// Numbers are fixed explicitly, so the number, not the position, defines each technique;
        /// None is 0, the default of an unset field.
        /// </summary>
        None            = 0,
        Created         = 1,
        ControlId       = 2,
        RelativePosition = 3,
        AttributePath   = 4,
        Neighbors       = 5,
        AttributeSimilarity = 6,
        EmptyAttributePath = 7,
        ControlIndex    = 8,
        Unidentified    = 9,
        Combinatorial   = 10,    // the AttributeGraphEngine: a leaf ghost assigned from the attributes combined along its path
        MANUAL_CONTAINER_DATA = 11 // ControlIdentificationEngine: the container data were set by hand and are kept
    }

    /// <summary>
    /// An individual identify technique that will be used to identify an instance.
    /// </summary>
    public interface IIdentificationTechnique
    {
        string Name { get; }
        bool Enabled { get; set; }
        int DefaultPriority { get; }
        /// <summary>
        /// Receives the parent ghost, the framework instance, the services used to inspect it and
        /// the name of the triggering event, and returns the ghost it settles on.
        /// </summary>
        Ghost IdentifyInstance(Ghost parent, object instance, IFrameworkServices frameworkServices, string callingEventName);
    }
}

/*
 * Answers, for the runner container, whether a design component is listed in the run package's
 * manifest, by comparing the component identity's string form with each manifest file id. Lookups
 * of individual components through it always report not found.
 */
using System;
using System.Linq;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Deployment.Services;
using System.ComponentModel;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Returns the design components for the alternative that are contained in the Run Package.
    /// </summary>
    [Service(typeof(IAlternativeDesignComponentProvider), ServiceType.Default, SupportedContainers.Runner)]
    public class RuntimeAlternativeDesignComponentProvider : IAlternativeDesignComponentProvider
    {

        #region Declarations
        private readonly IRuntimePackage mRuntimePackage;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeAlternativeDesignComponentProvider"/> class.
        /// </summary>
        /// <param name="runtimePackage">The run package.</param>        
        public RuntimeAlternativeDesignComponentProvider(IRuntimePackage runtimePackage)
        {
            mRuntimePackage = runtimePackage;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws when the identity is null or empty. Otherwise the match is case-insensitive, so
        /// an id that differs from a manifest entry only in letter case still counts as contained.
        /// </summary>
        public bool Contains(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var manifest = mRuntimePackage.GetManifest(true);
            return manifest.Files.Any(f => designCompId.ToString().Equals(f.Id, StringComparison.OrdinalIgnoreCase));
        }

        /// <inheritdoc/>
        public bool TryGet(ComponentIdentity uniqueId, out IComponent comp)
        {
            //Already got everything when doing ongetdesigncomponents
            comp = null;
            // Always reports not found and returns a null component, whatever id is passed.
            return false;
        }

        #endregion
    }
}

/*
 * Checks generated RASL by parsing it and works out which single component its include statements
 * point to. TryValidateRasl returns false for blank text or any exception, logging the latter, and
 * on success passes the syntax tree to GetAutomationContainerId. That walk skips the Globals
 * include and maps each remaining include to a component ID, redirecting included automations to
 * their scoped container. It yields null when includes disagree or a scoped container is missing,
 * so the caller treats the automation as not tied to any component.
 */
namespace Torrovio.Autopilot.Design.Services
{
    using System;
    using System.Linq;

    using Torrovio.Core.ComponentServices;
    using Torrovio.Design;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Design;
    using Torrovio.Shared;
    using Torrovio.RASL.Parser.Services;

    using global::RaltaRix.Design;

    /// <summary>
    /// A service that validates automations which were generated and ensures their RASL can be parsed and the 
    /// includes point to a valid component if any.
    /// </summary>
    [Service(typeof(IRaslAutomationValidator), ServiceType.Session, SupportedContainers.Studio)]
    public class RaslAutomationValidator : IRaslAutomationValidator
    {
        #region Member Variables

        /// <summary>
        /// Fields are set once in the constructor, and the service keeps no state between
        /// validations.
        /// </summary>
        private readonly ILogger mLogger;
        private readonly IParser mRaslParser;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new instance of the <see cref="RaslAutomationValidator"/> with the specified services.
        /// </summary>
        /// <param name="logger">A service that logs information to the Studio console.</param>
        /// <param name="raslParser">A service that parses RASL into a syntax tree.</param>
        /// <param name="componentDictionary">A service that provides metadata about RaltaRix components by their name.</param>
        /// <param name="componentInfoService">A service that saves metadata about RaltaRix components.</param>
        /// <param name="scopedAutomationHelper">A service that provides metadata about automation scoping.</param>
        public RaslAutomationValidator(ILogger logger, IParser raslParser, IComponentDictionaryService componentDictionary, IComponentInfoService componentInfoService, IStudioScopedAutomationHelper scopedAutomationHelper)
        {
            mLogger = logger;
            mRaslParser = raslParser;
            mComponentDictionary = componentDictionary;
            mComponentInfoService = componentInfoService;
            mScopedAutomationHelper = scopedAutomationHelper;
        }

        #endregion

        #region IRaslAutomationValidator Implementation

        /// <summary>
        /// Attempts to validate generated RASL to ensure it has all the validation for use in the IDE
        /// and can also determine which component had the automation.
        /// </summary>
        /// <param name="rasl">The RASL that defines this automation.</param>
        /// <param name="containerId">The data container identity that contains this automation.</param>
        public bool TryValidateRasl(string rasl, out ComponentIdentity containerId)
        {
            // containerId is cleared first so every false return, and a successful parse with no
            // usable includes, leaves it null.
            containerId = null;
            if (string.IsNullOrWhiteSpace(rasl))
            {
                return false;
            }

            try
            {
                // Parsing and the container lookup share one try block, so an exception from
                // either counts as invalid RASL, and containerId stays null then because it is
                // only assigned once the lookup returns.
                var syntax = mRaslParser.Parse(rasl, true);
                containerId = GetAutomationContainerId(syntax);
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged and turned into false rather than rethrown, so
                // AddAutomation can still create the file and report the error itself.
                mLogger.LogError<RaslAutomationValidator>(StudioLoggerConsts.AUTOPILOT, e, "Encountered an error parsing RASL");
                return false;
            }
        }
        #endregion

        #region Private Member Functions

        /// <summary>
        /// Walks the RASL syntax nodes and determines which data containers have an automation
        /// included in them. The automation is expected to just have one container included,
        /// independent of whether the container is an Element, Application, or Screen.
        /// </summary>
        /// <param name="syntax">The syntax that represents what the RASL from generation looks like.</param>
        /// <returns>The data container identity that contains an automation.</returns>
        private ComponentIdentity GetAutomationContainerId(Torrovio.RASL.Syntax.AutomationSyntax syntax)
        {
            // Includes named Globals are ignored and never count as a container; the filter is
            // lazy and runs as the loop below iterates.
            var includes = syntax.SyntaxParts.OfType<Torrovio.RASL.Syntax.IncludeSyntax>().Where(s => s.IncludeIdentifier.Value != "Globals");
            ComponentIdentity componentIdentity = null;
            foreach (var include in includes)
            {
                // Each remaining include name is resolved to a design component through the
                // component dictionary, and that component decides the ID used below.
                var scopedNames = mComponentDictionary.GetDesignComponentByRaslName(include.IncludeIdentifier.Value, true);
                ComponentIdentity id;
                // When the included component is itself an automation, the ID used is its scoped
                // container rather than the component's own UniqueId.
                if (mComponentInfoService.IsDesignComponentKind(scopedNames, DesignComponentKind.Automation))
                {
                    // This is a scoped automation and we cannot add scoped automations directly
                    // it must be done in Studio and then accessing the workspace from there.
                    var scopedId = mScopedAutomationHelper.GetScopedContainerId(scopedNames.UniqueId.ToString());
                    // If there is no scoped container return null so the automation
                    // will not be attempted to be added in Studio.
                    if (string.IsNullOrEmpty(scopedId))
                    {
                        return null;
                    }

                    id = new ComponentIdentity(scopedId);
                }
                else
                {
                    id = scopedNames.UniqueId;
                }

                // The first include sets the container and every later one must match it: includes
                // A, A give A, includes A, B give null, and no includes give null.
                if (ComponentIdentity.IsNullOrEmpty(componentIdentity))
                {
                    componentIdentity = id;
                }
                else if (componentIdentity != id)
                {
                    return null; // This means the automation includes more than one container so it is ambiguous.
                }
            }

            return componentIdentity;
        }
        #endregion
    }
}

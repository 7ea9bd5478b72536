/*
 * Exposes two of HtmlUtilities' static type checks as instance methods behind
 * IHtmlUtilitiesService, and the Service attribute registers this class as that service. Each call
 * forwards unchanged, so a null type still throws ArgumentNullException.
 */
using System;
using RaltaRix.Adapters.Virtual;
using Torrovio.Remoting;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using Newtonsoft.Json;
using RaltaRix;
using RaltaRix.Adapters;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Web.WebBase
{
    [ExcludeFromCodeCoverage]
    [Torrovio.RaltaRix.Service(typeof(IHtmlUtilitiesService))]
    public class HtmlUtilitiesService : IHtmlUtilitiesService
    {
        public bool IsLegacyWebControl(Type controlType)
        {
            return HtmlUtilities.IsLegacyWebControl(controlType);
        }

        public bool IsUwaDesignComponent(Type controlType)
        {
            return HtmlUtilities.IsUwaDesignComponent(controlType);
        }
    }
}

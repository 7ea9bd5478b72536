/*
 * Keeps each JsonParser component's generated parse type in step with its schema at design time.
 * After Initialize subscribes to global component-change events, every change to a JsonParser
 * regenerates C# classes from its schema. It validates and commits them as a script keyed by the
 * component's unique ID, then hands the resulting type back to the component. Clearing the schema
 * discards that script instead, and Dispose unsubscribes only once.
 */
using System;
using System.ComponentModel.Design;
using Torrovio.Controls.Components;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Scripting.Design.Services
{
    [Service(typeof(IJsonParserMonitorService), ServiceType.Public)]
    public class JsonParserMonitorService : IJsonParserMonitorService, IStartupInitialization, IDisposable
    {
        private bool mDisposing;

        private readonly IGlobalComponentChangeService mComponentChangeService;
        private readonly Torrovio.Scripting.Design.CodeGenerators.IJsonCodeGenerator mJsonCodeGenerator;
        private readonly IScriptService mScriptService;
        private readonly IComponentInfoService mComponentInfoService;

        public JsonParserMonitorService(IGlobalComponentChangeService componentChangeService,
                                         Torrovio.Scripting.Design.CodeGenerators.IJsonCodeGenerator jsonCodeGenerator,
                                         IScriptService scriptService,
                                         IComponentInfoService componentInfoService)
        {
            mComponentChangeService = componentChangeService;
            mJsonCodeGenerator = jsonCodeGenerator;
            mScriptService = scriptService;
            mComponentInfoService = componentInfoService;
        }

        public void Initialize()
        {
            mComponentChangeService.ComponentChanged += JsonParser_ComponentChanged;
        }

        public void Dispose()
        {
            // The flag makes Dispose idempotent, so a second call does not try to unsubscribe
            // again.
            if (mDisposing)
            {
                return;
            }
            mDisposing = true;

            mComponentChangeService.ComponentChanged -= JsonParser_ComponentChanged;
        }

        private void JsonParser_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            // Changes to any other kind of component are ignored.
            JsonParser jsonParserComponent = e.Component as JsonParser;
            if (jsonParserComponent != null)
            {
                global::RaltaRix.Design.ComponentIdentity componentIdentity = mComponentInfoService.GetUniqueId(jsonParserComponent);

                if (!string.IsNullOrWhiteSpace(jsonParserComponent.Schema))
                { 
                    // The class name is the identity text with backslashes and hyphens removed,
                    // for example "ab-cd" becomes "abcd".
                    string scriptClassName = componentIdentity.ToString()
                                                 .Replace(@"\", string.Empty)
                                                 .Replace("-", string.Empty);
                    string scriptSource = mJsonCodeGenerator.GenerateJsonClassesSource(scriptClassName, jsonParserComponent.Schema);

                    // Generated source that is blank or fails validation leaves the committed
                    // script and the component's parse type unchanged.
                    if (!string.IsNullOrWhiteSpace(scriptSource) && mScriptService.Validate(componentIdentity.ToString(), scriptSource, out var diagnosticInfos, out var refreshable))
                    {
                        mScriptService.CommitValidatedChanges(componentIdentity.ToString());
                        // The type is fetched only after the commit, so it comes from the newly
                        // committed script.
                        var type = mScriptService.GetScriptType(componentIdentity.ToString(), true);
                        jsonParserComponent.UpdateParseType(type);
                    }
                }
                else
                {
                    mScriptService.DiscardScript(componentIdentity.ToString());
                }
            }
        }
    }
}

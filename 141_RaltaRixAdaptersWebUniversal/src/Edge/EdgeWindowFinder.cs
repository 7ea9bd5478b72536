using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Utils;
using Newtonsoft.Json;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;

namespace RaltaRix.Adapters.Web.Universal.Edge
{
    public class EdgeWindowFinder : BrowserWindowFinder
    {
        private const string LOCAL_STATE_FILE_NAME = "Local State";

        public EdgeWindowFinder(TraceDelegate traceEventHandler, bool useWindowCaching, bool ignoreWindowPosition) : base(traceEventHandler, useWindowCaching, ignoreWindowPosition)
        {
            var browserTitlesAppendList = new List<string>();

            foreach (var profileName in GetProfileNames())
            {
                // Add a title for the hyphen version
                browserTitlesAppendList.Add($"{profileName} - Microsoft Edge");

                // Also add a title for the version with a zero-width space
                browserTitlesAppendList.Add($"{profileName} - Microsoft\u200B Edge");
            }


            mBrowserType = BrowserType.Edge;
            mMainBrowserWindowClass = "Chrome_WidgetWin_1";
            mBrowserProcessName = "msedge";
            mBrowserTitlesAppendText = browserTitlesAppendList.ToArray();
        }

        private List<string> GetProfileNames()
        {
            string method = "EdgeWindowFinder.GetProfileNames";

            var profileNames = new List<string>();
            string configFilePath = Path.Combine(EdgeHelper.GetCurrentUserEdgeUserDataDir(), LOCAL_STATE_FILE_NAME);

            string configFile = SecurityUtils.GetSecureFileName(configFilePath, true);

            if (!File.Exists(configFile))
            {
                mTracingHandler?.Invoke(TraceLevel.Error, $"{method}: Edge config file at {configFile} not found");
                return profileNames;
            }
            try
            {
                if (configFile.EndsWith(LOCAL_STATE_FILE_NAME))
                {
                    string configText;

                    using (StreamReader r = new StreamReader(configFile))
                    {
                        configText = r.ReadToEnd();
                    }

                    var obj = (JObject)JsonConvert.DeserializeObject(configText);

                    foreach (var token in obj.SelectTokens("$..info_cache..shortcut_name")) // Selects all values of "info_cache" that has property named "shortcut_name"
                    {
                        string name = token.Value<string>();

                        profileNames.Add(name);

#if DEBUG
                        mTracingHandler?.Invoke(TraceLevel.Info, $"{method}: Added name using shortcut_name:{name}");
#endif
                    }

                    foreach (var token in obj.SelectTokens("$..info_cache..name")) // Selects all values of "info_cache" that has property named "name"
                    {
                        var name = token.Value<string>();

                        if (!profileNames.Contains(name))
                        {
                            profileNames.Add(name);
#if DEBUG
                            mTracingHandler?.Invoke(TraceLevel.Info, $"{method}: Added name using name:{name}");
#endif
                        }
                        else
                        {
#if DEBUG
                            mTracingHandler?.Invoke(TraceLevel.Info, $"{method}: Skipping adding name:{name}");
#endif
                        }

                    }
                }
                else
                {
                    mTracingHandler?.Invoke(TraceLevel.Error, $"{method}: File doesn't end with the local state file currentPath:{configFile}");
                }

            }
            catch (Exception ex)
            {
                mTracingHandler?.Invoke(TraceLevel.Error, $"{method}: Exception while reading profile names from Edge config file {configFile}");
                mTracingHandler?.Invoke(TraceLevel.Error, "Ex:" + ex.Message);
                mTracingHandler?.Invoke(TraceLevel.Error, ex.StackTrace);
            }
            return profileNames;
        }
    }
}

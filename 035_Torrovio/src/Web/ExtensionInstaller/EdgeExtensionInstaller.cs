using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters.Web.Universal.Edge;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Utils;

namespace Torrovio.Web.ExtensionInstaller
{
    public class EdgeExtensionInstaller : BaseChromiumExtensionInstaller
    {        
        public EdgeExtensionInstaller(CommandLineHelper commandLineHelper) : base(commandLineHelper)
        {
        }

        protected override string CLASS_NAME => nameof(EdgeExtensionInstaller);

        protected override string BASE_KEY => "Microsoft\\" + BROWSER_NAME;

        protected override string BROWSER_NAME => "Edge";

        protected override BrowserType BrowserType => BrowserType.Edge;

        protected override string BrowserProcessName => "msedge";

        protected override bool IsBrowserInstalled()
        {
            return EdgeHelper.IsEdgeInstalled();
        }

        protected override void ShowExtendedValues()
        {
        }

        protected override bool IsBrowserRunning => EdgeHelper.IsEdgeRunning;

        protected override bool PerformInstall()
        {
            bool ret = base.PerformInstall();
            RemoveExternalUninstalls();
            return ret;
        }

        private void RemoveExternalUninstalls()
        {
            string thisMethod = CLASS_NAME + ".RemoveExternalUninstalls";

            List<string> preferenceFiles = GetPreferenceFiles();

            foreach (string preferenceFile in preferenceFiles)
            {
                string securePreferenceFile =
                    SecurityUtils.GetSecureFileName(preferenceFile, true);

                if (File.Exists(securePreferenceFile))
                {
                    JObject preferenceJObject = null;
                    try
                    {
                        using (StreamReader file = new StreamReader(securePreferenceFile))
                        {
                            string json = file.ReadToEnd();
                            preferenceJObject = JObject.Parse(json);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"{thisMethod}: {ex.GetType()} failed reading preference file. {ex.Message} located at {securePreferenceFile}");
                        Console.WriteLine(ex.StackTrace);
                    }

                    if (preferenceJObject != null 
                        && preferenceJObject["extensions"] != null
                        && preferenceJObject["extensions"]["external_uninstalls"] != null)
                    {
                        string extensionArray = preferenceJObject["extensions"]["external_uninstalls"].ToString();

                        Regex r = new Regex(mCommandLineHelper.ExtensionId);
                        preferenceJObject["extensions"]["external_uninstalls"] = r.Replace(extensionArray, "");

                        try
                        {
                            File.WriteAllText(securePreferenceFile, preferenceJObject.ToString());
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"{thisMethod}: {ex.GetType()} failed writing to preference file. {ex.Message} located at {securePreferenceFile}");
                            Console.WriteLine(ex.StackTrace);
                        }
                    }
                }
            }
        }

        private List<string> GetPreferenceFiles()
        {
            List<string> files = new List<string>();

            string[] allUsersEdgeUserDataDir = EdgeHelper.GetAllUsersEdgeUserDataDir();

            foreach (string edgeUserDataDir in allUsersEdgeUserDataDir)
            {
                if (Directory.Exists(edgeUserDataDir))
                {
                    try
                    {

                        string[] prefFiles = Directory.GetFiles(edgeUserDataDir, "Preferences", SearchOption.AllDirectories);

                        foreach (string file in prefFiles)
                        {
                            files.Add(file);
                        }
                    }
                    catch (Exception)
                    {
                        //skip it.
                        Console.WriteLine("EdgeExtensionInstaller.GetPreferenceFiles: Skipping '" + edgeUserDataDir + "'");
                    }
                }
            }

            return files;
        }
    }
}

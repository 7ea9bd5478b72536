using System;
using System.IO;
using System.Reflection;

namespace Torrovio.Web.ExtensionInstaller
{
    public class CommandLineHelper
    {
        public enum SupportedBrowserType
        {
            NOT_SPECIFIED, Chrome, Edge
        }

        public SupportedBrowserType Browser { get; set; } = SupportedBrowserType.NOT_SPECIFIED;
        public bool IsValid { get; set; } = true;
        public bool MessagingHostOnly { get; set; }
        public bool PauseBeforeExit { get; set; }
        public bool PerformInstall { get; set; }
        public bool PerformUninstall { get; set; }
        public string ExtensionId { get; set; } = "";
        public bool DevInstall { get; set; }
        public bool IsWebStoreExtension { get; set; }
        public bool QuietMode { get; set; }
        public bool ShowStatus { get; set; }
        public bool ShowHelp { get; set; }
        public bool ShowAdvancedHelp { get; set; }
        public bool QuietAbort { get; set; }
        private string ExecutingAssemblyName
        {
            get
            {
                return Path.GetFileName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            }
        }

        
        private const string DEV_EXTENSION_ID = "biggenjppnlfflikbkejbkeknnneahin";
        public const string LEGACY_191_PRIVATE_EXTENSION_ID = "lajjpilliikppcbaghjehndpfdiiphbe";
        public const string LEGACY_PBE_SELF_HOSTED_EXTENSION_ID = "iodegoagldeabbkcidchfdifcghijihb";
        public const string SELF_HOSTED_EXTENSION_ID = "ajdljdopijoelgfpiciloiamjdnlggbh";
        public const string WEBSTORE_EXTENSION_ID = "I do not know this value"; 

        private const string DEFAULT_EXTENSION_ID = SELF_HOSTED_EXTENSION_ID;

        public CommandLineHelper(string[] args)
        {
            ParseCommandLine(args);
        }

        public bool ParseCommandLine(string[] args)
        {
            int numMutuallyExclusiveParams = 0;
            string mutuallyExclusiveParamsSupplied = "";

            foreach (string commandLineParm in args)
            {
                string[] commands = commandLineParm.Split(':');
                switch (commands[0].ToLower())
                {
                    case "chrome":
                        if (Browser != SupportedBrowserType.NOT_SPECIFIED)
                        {
                            Console.WriteLine("Error: multiple browsers specified.");
                            IsValid = false;
                        }
                        Browser = SupportedBrowserType.Chrome;
                        continue;
                    case "edge":
                        if (Browser != SupportedBrowserType.NOT_SPECIFIED)
                        {
                            Console.WriteLine("Error: multiple browsers specified.");
                            IsValid = false;
                        }
                        Browser = SupportedBrowserType.Edge;
                        continue;
                    case "-h":
                        ShowHelp = true;
                        IsValid = false;
                        continue;
                    case "-ha":
                        ShowAdvancedHelp = true;
                        IsValid = false;
                        continue;
                    case "-i":
                        PerformInstall = true;
                        continue;
                    case "-id":
                        if (commands.Length > 1 && !string.IsNullOrEmpty(commands[1]))
                        {
                            ExtensionId = commands[1];
                            numMutuallyExclusiveParams++;
                            mutuallyExclusiveParamsSupplied += "-id ";
                        }
                        else
                        {
                            Console.WriteLine("Error: Command line option 'id' format is 'id:<extension id>");
                            IsValid = false;
                        }
                        continue;
                    case "-mh":
                        MessagingHostOnly = true;
                        continue;
                    case "-p":
                        PauseBeforeExit = true;
                        continue;
                    case "-q":
                        QuietMode = true;
                        continue;
                    case "-u":
                        PerformUninstall = true;
                        continue;
                    case "-devextension":
                        DevInstall = true;
                        numMutuallyExclusiveParams++;
                        mutuallyExclusiveParamsSupplied += "-devextension ";
                        continue;
                    case "-webstore":
                        IsWebStoreExtension = true;
                        numMutuallyExclusiveParams++;
                        mutuallyExclusiveParamsSupplied += "-webstore ";
                        continue;
                    case "-status":
                        ShowStatus = true;
                        continue;
                    case "-qa":
                        QuietAbort = true;
                        continue;
                    default:
                        Console.WriteLine("Error: Command line option '{0}' not recognized", commandLineParm);
                        IsValid = false;
                        continue;
                }
            }

            if (Browser == SupportedBrowserType.NOT_SPECIFIED && !(ShowHelp || ShowAdvancedHelp))
            {
                Console.WriteLine("Error: Unable to find valid command line option 'BrowserType'. This parameter is required.");
                IsValid = false;
            }

            if (PerformInstall && PerformUninstall)
            {
                Console.WriteLine("Error: Both uninstall and install options were specified");
                IsValid = false;
            }

            if (MessagingHostOnly && !PerformInstall && !PerformUninstall)
            {
                Console.WriteLine("Error: Install or uninstall option must be specified when messaging host only option is specified.");
                IsValid = false;
            }

            if (numMutuallyExclusiveParams > 1)
            {
                Console.WriteLine("Error: The following arguments are mutually exclusive and cannot be used at the same time: " + mutuallyExclusiveParamsSupplied);
                IsValid = false;                
            }

            if (string.IsNullOrEmpty(ExtensionId) && IsValid)
            {
                if (DevInstall)
                {
                    Console.WriteLine("Using development id " + DEV_EXTENSION_ID + ".");
                    ExtensionId = DEV_EXTENSION_ID;
                }
                else if (IsWebStoreExtension)
                {
                    Console.WriteLine("Using webstore extension id " + WEBSTORE_EXTENSION_ID + ".");
                    ExtensionId = WEBSTORE_EXTENSION_ID;
                }
                else
                {
                    Console.WriteLine("Extension id not specified. Defaulting to private extension id: " + DEFAULT_EXTENSION_ID + ".");
                    ExtensionId = DEFAULT_EXTENSION_ID;
                }
            }

            if (!(ShowHelp || ShowAdvancedHelp || IsValid))
            {
                Console.WriteLine("For help, type " + ExecutingAssemblyName + " –h");
            }

            return IsValid;
        }

        public void ShowHelpMenu()
        {
            string execAssembly = ExecutingAssemblyName;
            Console.WriteLine(execAssembly + " [Chrome | Edge] [options]");
            Console.WriteLine("");
            Console.WriteLine("Installs Chrome or Edge extension and messaging host. Available command line options:");
            Console.WriteLine("-i\t\tInstall extension if not installed (otherwise upgrade version) and install messaging host.");
            Console.WriteLine("-u\t\tUninstall the extension and messaging host.");
            Console.WriteLine("-ws\t\tInstall webstore extension");
            Console.WriteLine("-mh\t\tInstall messaging host only. -i or -u is required when using this option.");
            Console.WriteLine("-h\t\tDisplay help. Overrides all other options.");
            Console.WriteLine("-ha\t\tDisplay advanced help. Overrides all other options.");
            Console.WriteLine();
            Console.WriteLine("-status\t\tDisplays the registry keys for the specified browser, if the id is valid, and shows the current status of the extension.");
            Console.WriteLine();
            Console.WriteLine("-id:<extension id>\tSpecify extension id (default=" + DEFAULT_EXTENSION_ID + ") or install developer version.");
            Console.WriteLine();

            Console.WriteLine("Examples: ");
            Console.WriteLine(execAssembly + " Chrome -u");
            Console.WriteLine(execAssembly + " Chrome -i -mh -id:" + DEFAULT_EXTENSION_ID);
            Console.WriteLine(execAssembly + " Edge -u");            
            Console.WriteLine(execAssembly + " Edge -i -mh -id:" + DEFAULT_EXTENSION_ID);
            Console.WriteLine(execAssembly + " Chrome -status");
            Console.WriteLine(execAssembly + " -ha");
        }

        public void ShowAdvancedHelpMenu()
        {
            string execAssembly = ExecutingAssemblyName;
            Console.WriteLine(execAssembly + " [Chrome | Edge] [options]");
            Console.WriteLine("");
            Console.WriteLine("Installs Chrome or Edge extension and messaging host. Advanced command line options:");
            Console.WriteLine("-q\t\tQuiet mode. Does not prompt when Chrome/Edge is running prior to launching.");
            Console.WriteLine("-qa\t\tSilently aborts installation if browser is running.");
            Console.WriteLine("-p\t\tPause before exiting, so that the console output can be viewed.");
            Console.WriteLine("-h\t\tDisplay help. Overrides all other options.");
            Console.WriteLine("-ha\t\tDisplay advanced help. Overrides all other options.");
            Console.WriteLine();
            Console.WriteLine("-devextension\tInstall developer version. id:" + DEV_EXTENSION_ID);
            Console.WriteLine();
            Console.WriteLine("-webstore\tInstall messaging host to work with the official published extension from the Chrome Web Store. id:" +
                              WEBSTORE_EXTENSION_ID);
            Console.WriteLine();

            Console.WriteLine("Examples: ");
            Console.WriteLine(execAssembly + " Chrome -qa");
            Console.WriteLine(execAssembly + " Chrome -i -devextension");
            Console.WriteLine(execAssembly + " Chrome -webstore");
            Console.WriteLine(execAssembly + " Edge -qa");
            Console.WriteLine(execAssembly + " Edge -i -p -devextension");
            Console.WriteLine(execAssembly + " Edge -webstore");
            Console.WriteLine(execAssembly + " -h");
        }
    }
}

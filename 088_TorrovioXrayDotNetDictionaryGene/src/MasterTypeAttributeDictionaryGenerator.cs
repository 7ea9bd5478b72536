/*
 * Reads one command-line flag and, for a supported UI framework, has that framework's master
 * dictionary class generate its master TAD through a bridge service that works directly on files.
 * Interop is initialized from the current directory before any argument checks, so it runs even
 * when the arguments are rejected.
 */
using System;
using System.IO;
using RaltaRix.Services;
using Torrovio.Interop;
using Torrovio.Xray.Service;
using Torrovio.Brokers.Framework.DotNetWinforms;
using Torrovio.Brokers.Framework.DotNetWpf;

namespace Torrovio.Xray.DotNet.DictionaryGenerator
{
   /// <summary>
   /// This class is the entry point for the Master Type Attribute Dictionary (TAD) Generator CLI tool.
   /// It generates the master TAD for the selected UI framework.
   /// </summary>
   public class MasterTypeAttributeDictionaryGenerator
   {
      private const string ClassName = "MasterTypeAttributeDictionaryGenerator";
     

      /// <summary>
      /// Arg format: 
      /// -(winforms | wpf)
      /// If "-h" is the arg, then print out the help statement
      /// Number of args must == 1
      /// </summary>
      public static void Main(string[] args)
      {
         // Prefix used on every console message this method prints.
         const string MainMethodName = ClassName + ".Main";

         // Initialize the interop module from the current directory
         ScoutInterop.Initialize(Directory.GetCurrentDirectory());

         bool success = false;
         

         if (args.Length > 1)
         {
            Console.WriteLine(MainMethodName + ": Too many arguments: -h for help");
            return;
         }

         // Together with the check above, only exactly one argument reaches the switch; an empty
         // argument array ends here.
         if (args.Length != 1)
         {
            Console.WriteLine(MainMethodName + ": Master TAD Generator requires a framework flag: -h for help");
            return;
         }

         // Built once before the switch and handed to whichever generator runs; it is also built
         // for "-h" and unknown flags.
         IProjectXrayContentBridgeService contentBridgeService = new DirectFileContentBridgeService();

         // Lowercasing makes flags case-insensitive, so "-WPF" selects the WPF case, and the
         // default message echoes the lowercased text.
         string cmdsLower = args[0].ToLower();
         switch (cmdsLower)
         {
            case "-winforms":
               {
                  success = WinformsMasterTypeAttributeDictionary.GenerateMasterTAD(contentBridgeService);
                  break;
               }

            case "-wpf":
               {
                  success = WpfMasterTypeAttributeDictionary.GenerateMasterTAD(contentBridgeService);
                  break;
               }

            case "-h":
               {
                  Console.WriteLine(MainMethodName + ": Available frameworks" +
                                    "\nWindows Forms" + "\t-winforms" +
                                    "\nWPF" + "\t\t-wpf");
                  break;
               }


            // Unknown flags only print a message and return normally, like the help case.
            default:
               {
                  Console.WriteLine(MainMethodName + ": Unsupported flag " + cmdsLower + ": -h for help");
                  break;
               }
         }

      }
   }
}

using System;
using System.Linq;
using System.Windows.Forms;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.Web.ExtensionInstaller
{
    public static class WebExtensionInstallerMain
    {
        public static void Main(string[] args)
        {
            try
            {
                if (args?.Contains("/resolver", StringComparer.OrdinalIgnoreCase) == true)
                {
                    MessageBox.Show("Waiting for debugger to attach...", "Assembly Resolver", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                using (new ProductAssemblyResolver(Products.BROWSER_EXTENSION, Products.NATIVE_FOUNDATION))
                {
                    Run(args);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetType().Name + " in ExtensionInstaller: " + ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        //This prevents the assembly resolver from prejitting the executing assembly. After the resolver is installed it
        //inspects the executing assembly which eventually points back to this assembly. If allowed to prejit the executing
        //assembly the prejit code will be called before the resolver exists resulting in an unresolved reference exception.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Run(string[] args)
        {
            CommandLineHelper clh = new CommandLineHelper(args);

            if (clh.IsValid)
            {
                if (clh.ShowStatus)
                {
                    var installer = BrowserExtensionInstaller.GetBrowserExtensionInstaller(clh);
                    installer?.ShowStatus();
                }
                else
                {
                    var installer = BrowserExtensionInstaller.GetBrowserExtensionInstaller(clh);
                    installer?.Run();
                }
            }
 
            if (clh.ShowHelp)
            {
                clh.ShowHelpMenu();
            } else if (clh.ShowAdvancedHelp)
            {
                clh.ShowAdvancedHelpMenu();
            }
            if (clh.PauseBeforeExit)
            {
                Console.WriteLine("Press ENTER to quit");
                Console.ReadLine();
            }
     
        }

    }
}

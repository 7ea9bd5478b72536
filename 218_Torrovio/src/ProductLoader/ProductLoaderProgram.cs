/*
 * Starts the product loader: Main installs an assembly resolver for Updater assemblies, then the
 * no-inline Load parses the arguments into ProductLoaderOptions and passes them to Load(options),
 * which asks LoaderFactory for a loader and runs it. The raw text after '--args' is cut from
 * Environment.CommandLine separately and handed to the factory with the options. Failures end the
 * process with distinct exit codes: -10 parse error, -20 bad version, -30 no loader, -1
 * unsuccessful load or uncaught error, -2 load threw.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CommandLine;
using CommandLine.Text;
using Torrovio.ProductLoader.Services;
using Torrovio.Updater;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.ProductLoader
{
    public class ProductLoaderProgram
    {
        public static void Main(string[] args)
        {
            // A '/resolver' argument shows a modal box that blocks here until dismissed, giving
            // time to attach a debugger before the resolver is installed.
            if (args != null && args.Contains(@"/resolver", StringComparer.OrdinalIgnoreCase))
            {
                MessageBox.Show("Waiting for debugger to attach...", "Product Loader", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }

            // setup custom assembly resolver
            using (new ProductAssemblyResolver("Updater"))
            {
                // Load runs inside the using so the resolver stays registered for the whole load
                // and is removed only afterwards.
                Load(args);
            }
        }

        // prevents from JIT compiler to inline this method into Main()
        // this prevents method with App references from being loaded
        // before Main() sets the custom resolver.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Load(string[] args)
        {
            try
            {
                // Help text goes through LocalTextWriter, unknown arguments are ignored so tokens
                // meant for the loaded executable do not fail parsing, and AutoVersion is off so
                // the parser's built-in version switch does not claim '--version', which the
                // options use for the version to load.
                var parser = new CommandLine.Parser(settings =>
                {
                    settings.HelpWriter = new LocalTextWriter();
                    settings.CaseSensitive = false;
                    settings.AutoVersion = false;
                    settings.IgnoreUnknownArguments = true;
                });

                parser.ParseArguments<ProductLoaderOptions>(args)
                    .WithParsed(options => Load(options))
                    .WithNotParsed(errors => LogErrors(errors));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                Environment.Exit(-1);
            }
        }

        private static void LogErrors(System.Collections.Generic.IEnumerable<Error> errors)
        {
            errors.ToList().ForEach(error => { });
            // Error details are discarded; any parse failure simply exits with code -10.
            Environment.Exit(-10);
        }

        private static void Load(ProductLoaderOptions loaderOptions)
        {
            Logger.Initialize();
            Version version = null;
            if (!string.IsNullOrWhiteSpace(loaderOptions.Version) && !Version.TryParse(loaderOptions.Version, out version))
            {
                Logger.Error("Invalid version: " + loaderOptions.Version);
                Environment.Exit(-20);
            }

            Logger.Debug("Creating loader factory...");
            var factory = new LoaderFactory();

            Logger.Debug("Calling on factory to create loader...");
            string args = GetLoadArgs();
            // The factory receives the product name, the parsed version (null meaning latest), the
            // full options and the pass-through text; a null result exits with -30.
            var prod = factory.Create(loaderOptions.Product, version, loaderOptions, args);
            if (prod == null)
            {
                Logger.Error("Factory was unable to create Loader for " + loaderOptions.Product + ". Exiting...");
                Environment.Exit(-30);
                return;
            }

            Logger.Info("Factory created loader for Product: '" + prod.ProductName + "'.  Loader Type: " +
                        prod.GetType().FullName);

            try
            {
                using (prod)
                {
                    // A false result exits with -1, while an exception thrown by Load or by
                    // disposing the loader is caught below and exits with -2.
                    if (prod.Load())
                    {
                        Logger.Info("Load was successful");
                    }
                    else
                    {
                        Logger.Warn("Load was NOT successful");
                        Environment.Exit(-1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading application", ex);
                Environment.Exit(-2);
            }
        }

        private static readonly string LOAD_ARGS_SWITCH = "--args";

        /// <summary>
        /// Finds the first case-insensitive '--args' anywhere in the full command line and returns
        /// what follows it, skipping one separator character: for 'Loader.exe -p X --args -a 1' the
        /// result is '-a 1'; with no '--args' it returns an empty string.
        /// </summary>
        private static string GetLoadArgs()
        {
            int idx = Environment.CommandLine.IndexOf(LOAD_ARGS_SWITCH, StringComparison.OrdinalIgnoreCase);
            if (idx < 0)
            {
                return string.Empty;
            }

            return Environment.CommandLine.Substring(idx + LOAD_ARGS_SWITCH.Length + 1);
        }

        /// <summary>
        /// Help writer that drops the line containing ' --version ' from each written string: for
        /// 'A\r\n  --version  text\r\nB' it removes from the line break before through the line
        /// break after, giving 'AB'; strings without a line break on both sides pass through
        /// unchanged.
        /// </summary>
        class LocalTextWriter : TextWriter
        {
            public override System.Text.Encoding Encoding
            {
                get
                {
                    return Console.Out.Encoding;
                }
            }

            public override void Write(string value)
            {
                int versionidx = value.IndexOf(" --version ");
                if (versionidx >= 0)
                {
                    int lidx = value.LastIndexOf("\r\n", versionidx);
                    if (lidx >= 0)
                    {
                        int ridx = value.IndexOf("\r\n", versionidx);
                        if (ridx >= 0)
                        {
                            value = value.Substring(0, lidx) + value.Substring(ridx + 2);
                        }
                    }
                }

                Console.Out.Write(value);
            }
        }
    }
}

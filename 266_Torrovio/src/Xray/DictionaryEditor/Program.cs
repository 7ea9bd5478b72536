/*
 * Entry point that runs the WPF App inside a ProductAssemblyResolver scope.
 */
using Torrovio.Updater.TypeManagement;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Xray.DictionaryEditor;

[ExcludeFromCodeCoverage]
public class Program
{
    [STAThread]
    public static void Main()
    {
        // The resolver is disposed only after App.Main returns.
        using (new ProductAssemblyResolver("Runtime3", new string[] { "NativeFoundation" }))
        {
            App.Main();
        }
    }
}

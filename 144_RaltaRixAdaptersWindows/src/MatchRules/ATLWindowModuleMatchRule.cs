using System;
using System.ComponentModel;
using RaltaRix.Adapters.Windows.Win32;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules;

/// <summary>
/// Matches the window classes ATL registers, "ATL:address". The address changes from run to run, so the module that
/// registered the class is compared instead.
/// </summary>
[Description("ATL Window Module Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
public class ATLWindowModuleMatchRule : WindowMatchRule
{
    private const string ATL_PREFIX = "ATL:";
    private string mModuleName;

    /// <summary>True for a class name ATL registered.</summary>
    public static bool IsATLWindow(string className)
    {
        return className != null && className.StartsWith(ATL_PREFIX, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The file name of the module that registered the window's class, null if it is not known.</summary>
    public static string GetClassModuleName(IWindow window)
    {
        ulong hModule = (ulong)NativeMethods.GetClassLongPtr(window.Handle, NativeMethods.GCLP_HMODULE).ToInt64();
        IWindowsModule module = window.Process != null ? window.Process.Modules.GetByHandle(hModule) : null;
        return module != null ? System.IO.Path.GetFileName(module.FileName) : null;
    }

    /// <summary>The file name of the module whose ATL classes match.</summary>
    public string ModuleName
    {
        get { return mModuleName; }
        set { mModuleName = value; }
    }

    public override void Initialize(IWindow window)
    {
        mModuleName = GetClassModuleName(window);
    }

    public override bool IsMatch(IWindow window)
    {
        bool match = IsATLWindow(window.WindowClassName)
            && string.Equals(GetClassModuleName(window), mModuleName, StringComparison.OrdinalIgnoreCase);
        if (!match)
        {
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - ModuleName: {2}, Target ClassName: {3}",
                GetType().Name, window, mModuleName, window.WindowClassName));
        }
        return match;
    }
}

using System;
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules;

/// <summary>
/// Matches the window classes MFC registers, "Afx:instance:style:cursor:brush:icon". The instance and the handles
/// change from run to run, so only the class style is compared.
/// </summary>
[Description("Afx Class Name Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
public class AfxClassNameMatchRule : WindowMatchRule
{
    private const string AFX_PREFIX = "Afx:";
    private string mClassStyle;

    /// <summary>True for a class name MFC registered.</summary>
    public static bool IsAfxClassName(string className)
    {
        return className != null && className.StartsWith(AFX_PREFIX, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The class style part of an MFC class name, null if the name is not one.</summary>
    public static string GetClassStyle(string className)
    {
        if (!IsAfxClassName(className))
            return null;

        string[] parts = className.Split(':');
        return parts.Length > 2 ? parts[2] : string.Empty;
    }

    /// <summary>The class style (hexadecimal, as in the class name) a matching window's class has.</summary>
    public string ClassStyle
    {
        get { return mClassStyle; }
        set { mClassStyle = value; }
    }

    public override void Initialize(IWindow window)
    {
        mClassStyle = GetClassStyle(window.WindowClassName);
    }

    public override bool IsMatch(IWindow window)
    {
        string style = GetClassStyle(window.WindowClassName);
        bool match = style != null && string.Equals(style, mClassStyle, StringComparison.OrdinalIgnoreCase);
        if (!match)
        {
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - ClassStyle: {2}, Target ClassName: {3}",
                GetType().Name, window, mClassStyle, window.WindowClassName));
        }
        return match;
    }
}

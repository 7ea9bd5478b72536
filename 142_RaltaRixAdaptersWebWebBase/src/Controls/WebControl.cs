using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// A control of an element of a web page; the controls of the specific elements (Label, TextBox, Table, ...)
/// derive from it.
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class WebControl : RaltaRix.Adapters.Controls.Control, IMatchInProcess
{
    /// <summary>
    /// Web controls attach to element targets.
    /// </summary>
    protected override Type GetAllowedTargetType()
    {
        return typeof(VirtualHtmlElementTarget);
    }

    /// <summary>Taken while the control attaches or detaches its target.</summary>
    protected readonly object TargetSynchronizationObject = new object();

    /// <summary>The target as an element target, or null.</summary>
    [Browsable(false)]
    protected IHtmlElementTarget Element
    {
        get { return Target as IHtmlElementTarget; }
    }

    /// <summary>The target as an element target; throws when the control is not created.</summary>
    protected virtual IHtmlElementTarget VerifyElement()
    {
        return (IHtmlElementTarget)VerifyTarget();
    }

    private string mTagName;

    /// <summary>
    /// Gets or sets the tag name of the elements this control matches. Taken from the first element
    /// the control attaches to when not set.
    /// </summary>
    [DefaultValue(null)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public string TagName
    {
        get { return mTagName; }
        set { mTagName = value; }
    }

    /// <summary>
    /// Gets or sets the ID of the element this control matches when <see cref="UseElementId"/> is set.
    /// </summary>
    [DefaultValue(null)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public string ElementId { get; set; }

    /// <summary>
    /// Gets or sets whether the control looks its element up by <see cref="ElementId"/> instead of
    /// going through all the elements of its <see cref="TagName"/>.
    /// </summary>
    [DefaultValue(false)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public bool UseElementId { get; set; }

    /// <summary>
    /// Attaches to the element; a control without a tag name takes the element's.
    /// </summary>
    protected override void AttachTarget(ITarget target)
    {
        lock (this.TargetSynchronizationObject)
        {
            base.AttachTarget(target);
            VirtualHtmlElementTarget element = Target as VirtualHtmlElementTarget;
            if (mTagName == null && element != null)
            {
                mTagName = element.TagName;
            }
        }
    }

    /// <summary>Gets or sets the width of the element.</summary>
    [Browsable(false)]
    public virtual int Width
    {
        get { return ((VirtualHtmlElementTarget)VerifyElement()).Width; }
        set { ((VirtualHtmlElementTarget)VerifyElement()).Width = value; }
    }

    /// <summary>Gets or sets the height of the element.</summary>
    [Browsable(false)]
    public virtual int Height
    {
        get { return ((VirtualHtmlElementTarget)VerifyElement()).Height; }
        set { ((VirtualHtmlElementTarget)VerifyElement()).Height = value; }
    }

    /// <summary>Gets or sets the text of the element without its markup.</summary>
    [Browsable(false)]
    public virtual string InnerText
    {
        get { return VerifyElement().InnerText; }
        set { VerifyElement().InnerText = value; }
    }

    /// <summary>
    /// Makes the control of an element's kind (table, row, head cell, cell, or a plain web control) and
    /// attaches it to the element as it is, without matching.
    /// </summary>
    public static WebControl CreateControl(VirtualHtmlElementTarget target)
    {
        if (target == null)
            throw new ArgumentNullException(nameof(target));

        WebControl control;
        if (target is VirtualHtmlTableHeadCellElementTarget)
            control = new TableHeadCell();
        else if (target is IHtmlTableCellElementTarget)
            control = new TableCell();
        else if (target is IHtmlTableRowElementTarget)
            control = new TableRow();
        else if (target is IHtmlTableElementTarget)
            control = new Table();
        else
            control = new WebControl();

        control.Initialize(target);
        return control;
    }

    /// <summary>
    /// Gets the query of the control's element: its initial XPath selector with what the control's match rules add
    /// to it. A plain web control adds nothing; the cells, columns and extractions derived from it add their parts.
    /// </summary>
    protected virtual string GetAuxiliaryQueryInfoFromMatchRules(string initialSelector)
    {
        return initialSelector ?? string.Empty;
    }

    /// <summary>
    /// Matches the control among the page's elements the provider gives and attaches it to what it finds.
    /// Returns whether matching must go on out of process (nothing could be matched in process).
    /// </summary>
    public virtual bool MatchInProcess(ITargetProvider provider)
    {
        if (!CanMatch)
            return false;

        List<MatchElementResult> results = new List<MatchElementResult>();
        if (!MatchInProcess(provider, results, UseKeys, false))
            return true;

        // as the matching service does: one target, unless the control takes more (clones, queries)
        foreach (MatchElementResult result in results)
        {
            if (!CanMatch)
                break;
            AttachInternal(result.HtmlElement);
        }
        return false;
    }

    /// <summary>Gets the first element of the page the control matches, attached or not.</summary>
    public virtual ITarget FindMatchingTargetInProcess(ITargetProvider provider)
    {
        List<MatchElementResult> results = new List<MatchElementResult>();
        if (!MatchInProcess(provider, results, UseKeys, true) || results.Count == 0)
            return null;
        return results[0].HtmlElement;
    }

    /// <summary>
    /// Adds to the results the element targets of the provider that this control's match rules match; those
    /// already attached only when includeAttachedResults. Returns false when the provider has no elements to give.
    /// </summary>
    protected virtual bool MatchInProcess(ITargetProvider provider, List<MatchElementResult> results, bool useKeys, bool includeAttachedResults)
    {
        ICollection targets = provider.GetTargets(this);
        if (targets == null)
            return false;

        foreach (object item in targets)
        {
            VirtualHtmlElementTarget element = item as VirtualHtmlElementTarget;
            if (element == null || element.IsDisposed || (element.IsAttached && !includeAttachedResults))
                continue;
            if (IsMatch(element))
                results.Add(new MatchElementResult(element.Document, element));
        }
        return true;
    }

    /// <summary>
    /// Gets or sets the XPath selector of the element the control was made for, as the designer took it from
    /// the element (<see cref="VirtualHtmlElementTarget.XpathSelector"/>); queries of the control start from it.
    /// </summary>
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public string InitialXpathSelector { get; set; }

    /// <summary>Clicks the element by input simulation (left button, at its middle).</summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void PerformClick2()
    {
        VerifyElement().PerformClick2();
    }

    /// <summary>
    /// Gets the document the provider belongs to, and the element below which the control's elements are
    /// looked for: the provider itself when it is an element, else null (the whole document).
    /// </summary>
    protected VirtualHtmlDocumentTarget GetDocumentAndParentElementFromTarget(ITargetProvider provider, out object parentElement)
    {
        parentElement = null;
        if (provider is VirtualHtmlElementTarget element)
        {
            parentElement = element;
            return element.Document;
        }
        if (provider is VirtualHtmlDocumentTarget document)
            return document;
        throw new ArgumentException($"{GetType().Name}.GetDocumentAndParentElementFromTarget: {provider?.GetType().Name ?? "null"} is neither a document nor an element.", nameof(provider));
    }

    /// <summary>
    /// Turns a query of the studio (the intermediate code the query editor writes: conditions such as
    /// <c>Name.InnerText.StartsWithIgnoreCase("a")</c> or <c>Price.Value &gt; 5</c> joined by &amp;&amp;, || and !)
    /// into an XPath condition. A condition's control is this control, or one of its child controls by name; the
    /// control whose selector is initialSelector, and this control, stand for the element the condition is
    /// evaluated on ("."), any other child for its path from there. Empty when the query is empty.
    /// </summary>
    protected string CompileQuery(string query, string initialSelector = null)
    {
        if (string.IsNullOrWhiteSpace(query))
            return string.Empty;
        return new XPathQueryCompiler(this, initialSelector, query).Compile();
    }

    // Gets the XPath of the element a query names by the name of its control, relative to the evaluated element.
    private string GetQueryOperandPath(string controlName, string initialSelector)
    {
        if (controlName == Name)
            return ".";
        foreach (object child in Controls)
        {
            if (child is WebControl control && control.Name == controlName)
            {
                if (initialSelector != null && control.InitialXpathSelector == initialSelector)
                    return ".";
                string path = control.GetAuxiliaryQueryInfoFromMatchRules(control.InitialXpathSelector);
                return string.IsNullOrEmpty(path) ? "." : path;
            }
        }
        throw new ArgumentException($"The query names {controlName}, which is neither {Name} nor one of its controls.");
    }

    /// <summary>Parses the query editor's intermediate code and writes it as XPath 1.0.</summary>
    private sealed class XPathQueryCompiler
    {
        private static readonly string[] TextProperties = { "Text", "InnerText", "TextContent" };
        private const string UPPER = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string LOWER = "abcdefghijklmnopqrstuvwxyz";

        private readonly WebControl mControl;
        private readonly string mInitialSelector;
        private readonly List<string> mTokens = new List<string>();
        private int mPosition;

        public XPathQueryCompiler(WebControl control, string initialSelector, string query)
        {
            mControl = control;
            mInitialSelector = initialSelector;
            Tokenize(query);
        }

        public string Compile()
        {
            string xpath = ParseOr();
            if (mPosition < mTokens.Count)
                throw new FormatException($"The query has \"{mTokens[mPosition]}\" where it should end.");
            return xpath;
        }

        private void Tokenize(string query)
        {
            int i = 0;
            while (i < query.Length)
            {
                char c = query[i];
                if (char.IsWhiteSpace(c) || c == '?') { i++; continue; }
                if (c == '"')
                {
                    // a literal: \x stands for x
                    var literal = new System.Text.StringBuilder("\"");
                    i++;
                    while (i < query.Length && query[i] != '"')
                    {
                        if (query[i] == '\\' && i + 1 < query.Length) i++;
                        literal.Append(query[i++]);
                    }
                    if (i >= query.Length)
                        throw new FormatException("The query has a literal without its closing quote.");
                    i++;
                    mTokens.Add(literal.ToString());
                    continue;
                }
                if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '-' && i + 1 < query.Length && char.IsDigit(query[i + 1]))
                {
                    int start = i++;
                    while (i < query.Length && (char.IsLetterOrDigit(query[i]) || query[i] == '_' || query[i] == '.' || query[i] == '@'))
                        i++;
                    mTokens.Add(query.Substring(start, i - start));
                    continue;
                }
                string two = i + 1 < query.Length ? query.Substring(i, 2) : null;
                if (two == "&&" || two == "||" || two == "==" || two == "!=" || two == ">=" || two == "<=")
                {
                    mTokens.Add(two);
                    i += 2;
                    continue;
                }
                if ("()!<>,".IndexOf(c) < 0)
                    throw new FormatException($"The query has '{c}' where no part of a condition can stand.");
                mTokens.Add(c.ToString());
                i++;
            }
        }

        private string Peek() => mPosition < mTokens.Count ? mTokens[mPosition] : null;

        private string Next()
        {
            if (mPosition >= mTokens.Count)
                throw new FormatException("The query ends in the middle of a condition.");
            return mTokens[mPosition++];
        }

        private void Expect(string token)
        {
            string next = Next();
            if (next != token)
                throw new FormatException($"The query has \"{next}\" where \"{token}\" should stand.");
        }

        private string ParseOr()
        {
            string left = ParseAnd();
            while (Peek() == "||") { Next(); left = left + " or " + ParseAnd(); }
            return left;
        }

        private string ParseAnd()
        {
            string left = ParseUnary();
            while (Peek() == "&&") { Next(); left = left + " and " + ParseUnary(); }
            return left;
        }

        private string ParseUnary()
        {
            if (Peek() == "!") { Next(); return "not(" + ParseUnary() + ")"; }
            if (Peek() == "(") { Next(); string inner = ParseOr(); Expect(")"); return "(" + inner + ")"; }
            return ParseCondition();
        }

        // Control.Property.Method("value") or Control.Property op value
        private string ParseCondition()
        {
            string operand = Next();
            string[] parts = operand.Split('.');
            if (Peek() == "(")
            {
                if (parts.Length < 3)
                    throw new FormatException($"\"{operand}\" names no control, property and comparison.");
                string method = parts[parts.Length - 1];
                string value = GetValue(string.Join(".", parts, 0, parts.Length - 1));
                Next();
                string literal = ")" == Peek() ? string.Empty : ReadLiteral(Next());
                Expect(")");
                bool ignoreCase = method.EndsWith("IgnoreCase", StringComparison.Ordinal);
                if (ignoreCase)
                {
                    method = method.Substring(0, method.Length - "IgnoreCase".Length);
                    value = $"translate({value}, '{UPPER}', '{LOWER}')";
                    literal = literal.ToLowerInvariant();
                }
                string quoted = Quote(literal);
                switch (method)
                {
                    case "Equals": return $"{value} = {quoted}";
                    case "Contains": return $"contains({value}, {quoted})";
                    case "StartsWith": return $"starts-with({value}, {quoted})";
                    case "EndsWith": return $"substring({value}, string-length({value}) - string-length({quoted}) + 1) = {quoted}";
                    default: throw new FormatException($"The query compares by {method}, which has no XPath form.");
                }
            }

            string op = Next();
            string right = Next();
            if (right == "null")
            {
                string path = GetPath(parts);
                if (op == "==") return $"not({path})";
                if (op == "!=") return path;
                throw new FormatException($"The query compares null by {op}.");
            }
            string xpathOp = op == "==" ? "=" : op;
            if (xpathOp != "=" && xpathOp != "!=" && xpathOp != ">" && xpathOp != ">=" && xpathOp != "<" && xpathOp != "<=")
                throw new FormatException($"The query has \"{op}\" where a comparison should stand.");
            if (right.StartsWith("\"", StringComparison.Ordinal))
                return $"{GetValue(operand)} {xpathOp} {Quote(ReadLiteral(right))}";
            if (!decimal.TryParse(right, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _))
                throw new FormatException($"The query compares with \"{right}\", which is no number.");
            return $"number({GetValue(operand)}) {xpathOp} {right}";
        }

        private static string ReadLiteral(string token)
        {
            if (!token.StartsWith("\"", StringComparison.Ordinal))
                throw new FormatException($"The query has \"{token}\" where a quoted value should stand.");
            return token.Substring(1);
        }

        // Control.Property: the element's text, or the attribute of the property's name
        private string GetValue(string operand)
        {
            string[] parts = operand.Split('.');
            if (parts.Length < 2)
                throw new FormatException($"\"{operand}\" names no control and property.");
            string path = GetPath(parts);
            string property = parts[parts.Length - 1];
            if (Array.IndexOf(TextProperties, property) >= 0)
                return $"normalize-space({path})";
            return (path == "." ? "" : path + "/") + "@" + property.ToLowerInvariant();
        }

        private string GetPath(string[] parts)
        {
            return mControl.GetQueryOperandPath(string.Join(".", parts, 0, Math.Max(1, parts.Length - 1)), mInitialSelector);
        }

        private static string Quote(string value)
        {
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }
    }

    /// <summary>Gets whether the designer may change whether the control acts as a container.</summary>
    [Browsable(false)]
    public virtual bool CanModifyIsContainer
    {
        get { return true; }
    }
}

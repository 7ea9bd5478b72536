/*
 * Represents one column of an extracted table, always matched by query and never by keys.
 * Initialize records the target's XPath selector and numbers the column after its siblings.
 * MatchInProcess uses that selector with the compiled query to pull elements from the document. It
 * registers each element with the document and returns those not already attached.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using System.Text.RegularExpressions;


using Torrovio.RaltaRix;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;


using RaltaRix.TypeManagement;

using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;

using RaltaRix.Virtual.Web.Interfaces;
#endregion

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
	/// <summary>
	/// Represents a column of an extracted table.
	/// </summary>
	[ToolboxBitmap(typeof(TableRow), "TableColumn.bmp")]
	[DesignerCategory("Code")]
    [ToolboxItem(false)]
	public class TableColumnExtraction : WebControl
	{
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override UseKeysOrQuery UseKeysOrQuery
        {
            // Fixed to query matching; the overrides of UseKeys and CanExecuteQuery below keep
            // this column off the key path.
            get { return Torrovio.RaltaRix.UseKeysOrQuery.UseQuery; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override bool UseKeys
        {
            get { return false; }
        }

        [Category("Query")]
        public int ColumnOrder { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override string Query { get { return base.Query; } set { base.Query = value; } }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override bool CanExecuteQuery { get { return false; } }


        protected override Type GetAllowedTargetType()
		{
			return typeof(VirtualHtmlElementTarget);
		}
        


        protected override bool MatchInProcess(ITargetProvider provider, List<MatchElementResult> results, bool useKeys, bool includeAttachedResults)
        {
            // A non-blank QueryString takes precedence over Query.
            string query = string.IsNullOrWhiteSpace(QueryString) ? Query : QueryString;
            string spliceCondition = CompileQuery(query, InitialXpathSelector);

            try
            {
                VirtualHtmlDocumentTarget doc;
                doc = GetDocumentAndParentElementFromTarget(provider, out object parentElement);

                // Selects elements under parentElement using the stored initial selector and the
                // compiled splice condition.
                VirtualHtmlCollection _selectedElements = doc.StructuredDataMatchElement(parentElement, InitialXpathSelector, spliceCondition);

                var selectedElements = _selectedElements.AllItems;

                foreach (var el in selectedElements)
                {
                    doc.AddElement(el as VirtualHtmlElementTarget);
                    MatchElementResult mer = new MatchElementResult(doc, el);
                    //If this element is already attached (due to an earlier match by an identical match object) don't add it to the list.
                    //This is to keep the coordinates of different matches with the same set of match attributes from overlapping.
                    if (((ITarget)(mer.HtmlElement)).IsAttached == false)
                        results.Add(mer);
                }

                // Keeps every selected element, including those skipped above as already attached.
                this.QueryResults = selectedElements.Select(e => e as VirtualHtmlElementTarget).ToList();

            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                Diagnostic.PublishException(ex);
                return false;
            }

            return true;
        }

        protected override string GetAuxiliaryQueryInfoFromMatchRules(string initialSelector)
        {
            string value = base.GetAuxiliaryQueryInfoFromMatchRules(initialSelector);

            // Removes every "./segment/" prefix, so "./tr/td[2]" becomes "td[2]".
            var pattern = @"\./[^/]*/";
            string replacement = "";
            Regex rgx = new Regex(pattern);
            string result = rgx.Replace(value, replacement);

            return result;
        }

        public override void Initialize(ITarget target)
        {
            // Set before base.Initialize so the selector is available during base initialization.
            // A target that is not a VirtualHtmlElementTarget throws InvalidCastException here.
            InitialXpathSelector = ((VirtualHtmlElementTarget)target).XpathSelector;

            base.Initialize(target);
            var parent = Parent as TableExtraction; // as opposed to this.Parent.Target
            if (parent != null)
            {
                // The highest ColumnOrder among the parent's TableColumnExtraction children, for
                // example 0, 1 and 2, gives 3 for this column. Max throws
                // InvalidOperationException if the parent holds none.
                var order = ((ControlBase)parent).Controls.ToArray().OfType<TableColumnExtraction>().Max(column => column.ColumnOrder);
                this.ColumnOrder = ++order;
            }
        }
    }
}

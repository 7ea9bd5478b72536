using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RaltaRix.Adapters.Web.WebBase.MatchRules;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
    /// <summary>
    /// Designer of the key/value match rules of web targets: lets the user pick the keys (properties or
    /// attributes) of a target that the new rules match on.
    /// </summary>
    public static class MatchRuleDesigner
    {
        /// <summary>
        /// Displays the keys the target offers for the match rule type and returns the keys picked,
        /// one rule each; null when the user cancels.
        /// </summary>
        public static ICollection<object> GetPropertyNames(ITarget target, Type matchRuleType)
        {
            using (Form form = new Form())
            using (CheckedListBox list = new CheckedListBox())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                form.Text = "Select " + (IsAttributeRule(matchRuleType) ? "Attributes" : "Properties");
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = false;
                list.Dock = DockStyle.Fill;
                list.CheckOnClick = true;
                list.Items.AddRange(GetKeys(target, matchRuleType).ToArray<object>());
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Dock = DockStyle.Bottom;
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.Dock = DockStyle.Bottom;
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }
                return list.CheckedItems.Cast<object>().ToList();
            }
        }

        /// <summary>
        /// The keys the target offers for the rule type, each once: an element's attributes for attribute
        /// rules, else the properties of the element or document.
        /// </summary>
        public static List<string> GetKeys(ITarget target, Type matchRuleType)
        {
            IEnumerable<InspectionResult> results;
            if (IsAttributeRule(matchRuleType))
            {
                results = (target as VirtualHtmlElementTarget)?.InspectAttributes(false);
            }
            else if (target is VirtualHtmlElementTarget element)
            {
                results = element.InspectProperties(string.Empty, false);
            }
            else
            {
                results = (target as VirtualHtmlDocumentTarget)?.InspectProperties(string.Empty, false);
            }
            return (results ?? Enumerable.Empty<InspectionResult>())
                .Select(result => result.Name)
                .Where(name => !string.IsNullOrEmpty(name))
                .Distinct()
                .ToList();
        }

        private static bool IsAttributeRule(Type matchRuleType)
        {
            return typeof(VirtualAttributeMatchRule).IsAssignableFrom(matchRuleType);
        }
    }
}

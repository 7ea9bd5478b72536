using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.SiebelAdapterConverter;
using Xunit;

namespace Torrovio.Tests
{
    public class SiebelAdapterConverterTests
    {
        // One HI page with a Siebel control and a title rule whose text lies in its nested TextMatchRule.
        private const string Adapter =
            "<Root><RaltaRix.Adapters.Web.Controls.WebPage Id=\"WebPage-1\" Name=\"Profile\">" +
            "<TargetTypeString Value=\"RaltaRix.Adapters.Web.HtmlDocument, RaltaRix.Adapters.Web\" />" +
            "<Content Name=\"MatchRules\"><Items>" +
            "<RaltaRix.Adapters.Web.MatchRules.DocumentTitleMatchRule Id=\"DocumentTitleMatchRule-1\" Name=\"DocumentTitleMatchRule-1\">" +
            "<Content Name=\"firstRule\"><Items><RaltaRix.Adapters.MatchRules.TextMatchRule Id=\"TextMatchRule-1\" Name=\"TitleMatchRule\">" +
            "<Attribute Name=\"Text\" Value=\"Profile Page\" />" +
            "</RaltaRix.Adapters.MatchRules.TextMatchRule></Items></Content>" +
            "</RaltaRix.Adapters.Web.MatchRules.DocumentTitleMatchRule></Items></Content>" +
            "<Content Name=\"Controls\"><Items><RaltaRix.Adapters.Siebel.SiebelButton Id=\"SiebelButton-1\" Name=\"Save\">" +
            "<TagName Value=\"BUTTON\" /><TargetTypeString Value=\"RaltaRix.Adapters.Siebel.SiebelTarget\" />" +
            "</RaltaRix.Adapters.Siebel.SiebelButton></Items></Content>" +
            "</RaltaRix.Adapters.Web.Controls.WebPage></Root>";

        [Fact]
        public void TitleRuleTextInItsNestedTextMatchRuleIsFoundAndLosesTheTrailingPage()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Adapter.os");
            File.WriteAllText(file, Adapter);
            try
            {
                using (var form = new Form1())
                {
                    IntPtr handle = form.Handle;
                    ((TextBox)typeof(Form1).GetField("textBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = file;

                    typeof(Form1).GetMethod("ConvertHIAdapterToOpenUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

                    var processed = (List<string>)typeof(Form1).GetField("mItemsProcessed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    Assert.Contains("   Replaced DocumentTitleMatchRule with SiebelOpenUITitleMatchRule.  New title match string=\"Profile\"", processed);
                }
            }
            finally
            {
                File.Delete(folder + "\\Adapter-converted.os");
                Directory.Delete(folder, true);
            }
        }
    }
}

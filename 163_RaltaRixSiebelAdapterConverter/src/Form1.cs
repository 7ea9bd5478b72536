/*
 * Converts an adapter XML file into a restructured copy saved beside it with "-converted" added to
 * its name. The Convert button checks the inputs and starts the background worker. The worker
 * calls ConvertHIAdapterToOpenUI, which reads the form's controls through OnUiThread and rewrites
 * each qualifying WebPage into a view control. It then wraps all of the views in one new top-level
 * WebPage that carries a URL match rule built from the form's text boxes. Messages go into three
 * lists that the worker fills and the results window later receives. When the worker finishes, or
 * after a caught exception, ShowConversionResults opens that window on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace RaltaRix.SiebelAdapterConverter
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// These WEBPAGE_ values become the Value attributes of the generated top-level page's
        /// property elements, except WEBPAGE_CONTROL_NAME, which is only the default text put into
        /// the page-name box.
        /// </summary>
        private const string WEBPAGE_CONTROL_NAME = "OpenUIMain";
        private const string WEBPAGE_ID = "WebPage-generated";
        private const string WEBPAGE_DUMMY = "0";
        private const string WEBPAGE_FORWARD = "True";
        private const string WEBPAGE_IS_GLOBAL = "True";
        private const string WEBPAGE_MATCHING_INDEX = "1";
        /// <summary>
        /// Written as the TargetTypeString of the new top-level page, so the wrapper keeps a
        /// web-document target while the pages inside it get view targets.
        /// </summary>
        private const string WEBPAGE_TYPE_STRING = "RaltaRix.Adapters.Web.HtmlDocument, RaltaRix.Adapters.Web";

        /// <summary>
        /// The MATCH_RULE_ strings are never written to the file directly:
        /// GenerateMainWebPageValues copies them into the text boxes, and the conversion writes
        /// whatever the boxes hold at that time, verbatim.
        /// </summary>
        private const string MATCH_RULE_NAME = "OpenUIMainDocumentUrlMatchRule";
        private const string MATCH_RULE_ID = "OpenUIMainDocumentUrlMatchRule-generated";
        private const string MATCH_RULE_FRAGMENT = "Simple|True|(User Culture)|";
        private const string MATCH_RULE_HOST = "Simple|True|(User Culture)|crm.example";
        private const string MATCH_RULE_PATH = "Simple|True|(User Culture)|/callcenter_enu/start.swe";
        private const string MATCH_RULE_PORT = "443";
        private const string MATCH_RULE_QUERY = "Simple|True|(User Culture)|";
        private const string MATCH_RULE_SCHEME = "Simple|True|(User Culture)|https";

        /// <summary>
        /// Filled by the constructor with every TextBox in groupBox1 and groupBox2, which is the
        /// page-name box and the eight match-rule boxes; btnConvert_Click checks these for empty
        /// text, but not the file path or the two fragment boxes.
        /// </summary>
        private List<TextBox> mUserInputs = new List<TextBox>();

        /// <summary>
        /// Set only when a converted file is actually saved; a run that finds no qualifying pages
        /// leaves the value from any earlier run.
        /// </summary>
        private string mConvertedFileFullName;

        /// <summary>
        /// The three message lists are cleared and filled on the worker thread, then passed to the
        /// results window after the run. They have no locking, so the run must end before they are
        /// read.
        /// </summary>
        private List<string> mItemsProcessed = new List<string>();
        private List<string> mErrors = new List<string>();
        private List<string> mFollowup = new List<string>();

        /// <summary>
        /// Replaced by a new window on every ShowConversionResults call; earlier windows stay open
        /// on their own.
        /// </summary>
        private ConversionResults mResultsForm;

        public Form1()
        {
            // Must run first so that the group boxes exist and hold their child controls when the
            // loops below collect the text boxes.
            InitializeComponent();

            foreach (Control c in groupBox1.Controls)
            {
                if (c is TextBox tb)
                    mUserInputs.Add(tb);
            }

            foreach (Control c in groupBox2.Controls)
            {
                if (c is TextBox tb)
                    mUserInputs.Add(tb);
            }
        }

        /// <summary>
        /// Choosing a file also overwrites every match-rule and page-name box with the defaults,
        /// discarding any edits made before the file was picked.
        /// </summary>
        private void btnFileChooser_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Multiselect = false;
                dlg.Filter = "RaltaRix Files|*.os";
                // Starts browsing in the folder that holds the running executable.
                dlg.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    textBox1.Text = dlg.FileName;
                    GenerateMainWebPageValues();
                }
            }
        }

        /// <summary>
        /// Checks run in order: file exists, required boxes non-empty, worker idle. Only then is
        /// the progress bar reset and the conversion started on the worker thread.
        /// </summary>
        private void btnConvert_Click(object sender, EventArgs e)
        {
            if (!File.Exists(textBox1.Text))
            {
                MessageBox.Show("File does not exist!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // At most one prompt is shown. On the first empty box, Yes skips checking the
            // remaining boxes and No cancels the conversion.
            foreach (TextBox tb in mUserInputs)
            {
                if (string.IsNullOrEmpty(tb.Text))
                {
                    DialogResult result = MessageBox.Show("One or more of the required fields are empty!\nDo you want to continue?", "Empty Fileds", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result == DialogResult.Yes)
                        break;
                    else
                        return;
                }
            }

            // RunWorkerAsync throws if the worker is already running, so a second click while busy
            // is turned into a message instead.
            if (backgroundWorker1.IsBusy)
            {
                MessageBox.Show("Conversion in progress, please wait!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            progressBar1.Visible = true;
            progressBar1.Value = 0;
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// This is the only place that fills matchRuleName and matchRuleID, because the designer
        /// disables both boxes. Before a file is chosen, they stay empty and trigger the
        /// empty-field prompt.
        /// </summary>
        private void GenerateMainWebPageValues()
        {
            topPageName.Text = WEBPAGE_CONTROL_NAME;
            matchRuleName.Text = MATCH_RULE_NAME;
            matchRuleID.Text = MATCH_RULE_ID;
            matchRuleFragment.Text = MATCH_RULE_FRAGMENT;
            matchRuleHost.Text = MATCH_RULE_HOST;
            matchRulePath.Text = MATCH_RULE_PATH;
            matchRulePort.Text = MATCH_RULE_PORT;
            matchRuleQuery.Text = MATCH_RULE_QUERY;
            matchRuleScheme.Text = MATCH_RULE_SCHEME;
        }

        /// <summary>
        /// Runs on the worker thread, so every control read goes through OnUiThread. Steps: remove
        /// the factory element, select pages that hold any control whose tag contains "Siebel",
        /// rewrite each page's match rules and controls in place, clone it into a view element,
        /// then wrap all views in one new top-level page and save. If no page qualifies, nothing is
        /// saved and progress is never set to 100.
        /// </summary>
        private void ConvertHIAdapterToOpenUI()
        {
            // The lists are reused across runs, so they are emptied before anything is logged for
            // this file.
            mErrors.Clear();
            mFollowup.Clear();
            mItemsProcessed.Clear();

            // Read once here, so editing the path box during a run does not affect which file is
            // loaded or where the result is saved.
            string fullFilePath = OnUiThread(() => textBox1.Text);

            LogItemProcessed($"Converting file {fullFilePath}");

            // With a null resolver, external resources that the file references, such as a DTD,
            // are not fetched while it loads.
            XmlDocument doc = new XmlDocument() { XmlResolver = null };
            doc.Load(fullFilePath);

            // A root-less document logs an error and returns normally, so the worker is not
            // cancelled and the results window still opens showing that error.
            if (doc.DocumentElement == null)
            {
                LogError($"{fullFilePath} does not have a root element");
                return;
            }

            XmlElement root = doc.DocumentElement;

            ////////////////////////////////////
            // Remove the SiebelCommonFactory //
            ////////////////////////////////////
            XmlNodeList commonFactoryNodes = root.GetElementsByTagName("RaltaRix.Adapters.Siebel.SiebelCommon.SiebelCommonFactory");
            // Only the first matching element anywhere in the document is removed.
            if (commonFactoryNodes.Count > 0)
            {
                XmlNode commonFactoryNode = commonFactoryNodes[0];
                if (commonFactoryNode.ParentNode != null)
                {
                    commonFactoryNode.ParentNode.RemoveChild(commonFactoryNode);

                    LogItemProcessed("Removed SiebelCommonFactory");
                }
            }


            ///////////////////////////////////
            // Get the top-level WebPage IDs //
            ///////////////////////////////////
            XmlNodeList pageNodes = root.GetElementsByTagName("RaltaRix.Adapters.Web.Controls.WebPage");
            // GetElementsByTagName returns a live list. The qualifying pages are gathered into a
            // separate list, because the later loop removes pages from the tree, which would
            // change the live list.
            List<XmlNode> likelyPageNodes = new List<XmlNode>();

            foreach (XmlNode pageNode in pageNodes)
            {
                bool isLikelyPage = false;

                XmlNodeList contentNodes = pageNode.SelectNodes("./Content");

                // A page qualifies when a direct Content child named "Controls" has an Items
                // element with at least one child whose tag name contains "Siebel". Pages with no
                // Content children at all are skipped without a follow-up note.
                if (contentNodes.Count >= 1)
                {
                    if (contentNodes.Count >= 1)
                    {
                        foreach (XmlNode contentNode in contentNodes)
                        {
                            if (contentNode.Attributes["Name"] != null && contentNode.SelectSingleNode("./Items") != null && contentNode.Attributes["Name"].Value == "Controls")
                            {
                                XmlNodeList childNodes = contentNode["Items"].ChildNodes;
                                foreach (XmlNode childNode in childNodes)
                                {
                                    if (childNode.Name.Contains("Siebel"))
                                    {
                                        isLikelyPage = true;
                                        likelyPageNodes.Add(pageNode);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Inform users about non-Siebel ones
                    if (!isLikelyPage)
                    {
                        LogFollowup($"WebPage [{pageNode.Attributes["Name"].Value}] was not converted to be an OpenUI View; it has no Siebel controls as children");
                    }
                }
            }

            // Shared by every page, so new title rules are numbered across the whole file:
            // viewTitleMatchRule1, viewTitleMatchRule2, and so on, not restarting per page.
            int titleMatchCount = 1;
            int pageCount = 1;
            // The progress divisor. With 25 qualifying pages, the loop reports 40 at page 10 and
            // 80 at page 20, and the final save reports 100.
            int totalCount = likelyPageNodes.Count;             // Used for updating progress bar

            // Overwritten for each page, so the new top-level page is appended under the parent of
            // the last page processed.
            XmlNode topLevelParentNode = null;                  // top-level WebPage's parent (only write them once)
            List<XmlNode> viewNodes = new List<XmlNode>();

            // Holds the screen nav control taken out of a view so it can be re-added directly
            // under the new top-level page; the flag ensures it is removed from a view only once.
            XmlElement hiddenScreenNavControl = null;
            bool foundHiddenScreenNavControl = false;

            foreach (XmlNode webPageNode in likelyPageNodes)
            {
                // Captured before the page is removed from the tree at the end of this iteration,
                // because ParentNode is null afterwards.
                topLevelParentNode = webPageNode.ParentNode;
                LogItemProcessed($"Converting WebPage [{webPageNode.Attributes["Name"].Value}] to be an OpenUI View control");
                
                XmlNodeList contentNodes = webPageNode.SelectNodes("./Content");

                // Replace the WebPage TargetTypeString with OpenUIView
                webPageNode["TargetTypeString"].Attributes["Value"].Value = "RaltaRix.Adapters.Siebel.SiebelOpenUI.SiebelOpenUIViewTarget, RaltaRix.Adapters.Siebel";

                // Every Content child is handled in place. The one named "MatchRules" gets its URL
                // and title rules rewritten and then skips the control handling. Every other
                // Content child is treated as a container of controls through its Items element.
                foreach (XmlNode contentNode in contentNodes)
                {
                    // Remove old DocumentUrlMatchRules
                    if (contentNode.Attributes["Name"].Value == "MatchRules")
                    {
                        XmlElement itemsNode = contentNode["Items"];

                        // Matches rules at any depth under Items. The live result is copied into a
                        // list before removal, because removing nodes from a live list while
                        // enumerating it would skip entries.
                        XmlNodeList documentUrlNodes = itemsNode.GetElementsByTagName("RaltaRix.Adapters.Web.MatchRules.DocumentUrlMatchRule");

                        List<XmlNode> documentUrlNodeList = new List<XmlNode>();

                        foreach (XmlNode documentUrlNode in documentUrlNodes)
                        {
                            documentUrlNodeList.Add(documentUrlNode);
                        }

                        foreach (XmlNode documentUrlNode in documentUrlNodeList)
                        {
                            LogItemProcessed($"   Removed DocumentUrlMatchRule");
                            documentUrlNode.ParentNode.RemoveChild(documentUrlNode);
                        }

                        // Replace title match rules
                        //      <Content Name="MatchRules">
                        //          <Items>
                        //              <RaltaRix.Adapters.Web.MatchRules.DocumentTitleMatchRule Id="DocumentTitleMatchRule-1526153625996" Name="DocumentTitleMatchRule-1526153625996">
                        //                  <Content Name="firstRule">
                        //                      <Items>
                        //                          <RaltaRix.Adapters.MatchRules.TextMatchRule Id="TextMatchRule-1526153625996" Name="TitleMatchRule">
                        //                              <Attribute Name="Text" Value="OptionsL3_Profile" />  <<<< OLD (replace with 'viewTitleMatchRule1', 'viewTitleMatchRule2', 'viewTitleMatchRule3' etc)
                        //

                        XmlNodeList titleNodes = itemsNode.GetElementsByTagName("RaltaRix.Adapters.Web.MatchRules.DocumentTitleMatchRule");
                        List<XmlNode> titleNodeList = new List<XmlNode>();

                        // A page without title rules is still converted, with only a follow-up
                        // note, because it may then match nothing.
                        if (titleNodes.Count == 0)
                        {
                            LogFollowup($"WebPage [{webPageNode.Attributes["Name"].Value}] was converted to an OpenUI View, but no DocumentTitleMatchRule was found to convert.  View may not match, and this should be fixed manually");
                        }
                            
                        foreach (XmlNode titleNode in titleNodes)
                        {
                            titleNodeList.Add(titleNode);
                        }

                        // Each old title rule is replaced by a new element that takes its
                        // attributes and children, with the same trailing " page" trimming applied
                        // to the title text.
                        foreach (XmlNode titleNode in titleNodeList)
                        {
                            XmlElement siebelMatchRule = doc.CreateElement("RaltaRix.Adapters.Siebel.MatchRules.SiebelOpenUITitleMatchRule");

                            // The attributes are copied to a list first, because each one is moved
                            // to the new element inside the loop and that changes the collection
                            // being read.
                            List<XmlAttribute> attrList = new List<XmlAttribute>();

                            foreach (XmlAttribute attr in titleNode.Attributes)
                            {
                                attrList.Add(attr);
                            }

                            string title = null;

                            foreach (XmlAttribute attr in attrList)
                            {
                                if (attr.Name == "Name")
                                {
                                    // Post-increment: the current count is used, then the shared
                                    // counter advances for the next rule.
                                    attr.Value = "viewTitleMatchRule" + titleMatchCount++;
                                }

                                if (attr.Name == "Text")
                                {
                                    title = attr.Value;

                                    // HI match rules contained the word 'page' at the end of the title which isn't
                                    // valid for OpenUI matching
                                    if (title.EndsWith(" page", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Drops the trailing five characters, case-insensitively:
                                        // "Profile Page" becomes "Profile". A Text attribute on the
                                        // rule element itself is handled here, a nested one below.
                                        title = title.Substring(0, title.Length - 5);
                                        attr.Value = title;
                                    }
                                }

                                siebelMatchRule.Attributes.Append(attr);
                            }

                            // An HI title rule keeps its text in the nested TextMatchRule, as shown
                            // above; the same trailing ' page' is dropped there.
                            XmlNode nestedText = titleNode.SelectSingleNode("./Content[@Name=\"firstRule\"]/Items/*/Attribute[@Name=\"Text\"]/@Value");
                            // The nested TextMatchRule text is used only when the rule element had
                            // no Text attribute of its own. An example is "Profile page", which
                            // becomes "Profile".
                            if (title == null && nestedText != null)
                            {
                                title = nestedText.Value;
                                if (title.EndsWith(" page", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    title = title.Substring(0, title.Length - 5);
                                    nestedText.Value = title;
                                }
                            }

                            // No log line is written when neither place held a title; the rule is
                            // still replaced.
                            if (title != null)
                                LogItemProcessed($"   Replaced DocumentTitleMatchRule with SiebelOpenUITitleMatchRule.  New title match string=\"{title}\"");

                            // AppendChild moves the node, so FirstChild advances each pass and the
                            // loop ends once titleNode is empty. Child elements, including the
                            // nested TextMatchRule text trimmed above, are moved as they are.
                            while (titleNode.HasChildNodes)
                            {
                                siebelMatchRule.AppendChild(titleNode.FirstChild);
                            }

                            // The parent is saved before removal, because ParentNode is cleared
                            // once the old rule is detached.
                            XmlNode titleParent = titleNode.ParentNode;
                            titleParent.RemoveChild(titleNode);

                            // The new rule goes to the end of the same parent, after any rules that
                            // were not replaced.
                            titleParent.AppendChild(siebelMatchRule);
                        }

                        // Skips the control handling below, which would otherwise treat the
                        // match-rule Items as controls.
                        continue;
                    }


                    XmlElement itemsNode2 = contentNode["Items"];

                    // Replacements are only collected during the loop. Removing or adding children
                    // of itemsNode2 while enumerating its ChildNodes would disturb the
                    // enumeration, so those changes are applied after it.
                    List<XmlNode> spansToRemove = new List<XmlNode>();
                    List<XmlNode> buttonsToAdd = new List<XmlNode>();

                    foreach (XmlElement node in itemsNode2.ChildNodes)
                    {
                        // *******************************************
                        // If option was checked, change nodes like
                        //      <RaltaRix.Adapters.Web.Controls.BasicSpan Id="BasicSpan-1622088710938" Name="S_BasicSpan">

                        //              To type BUTTON:RaltaRix.Adapters.Web.HtmlButtonElement

                        bool libraryObjectHandled = false;

                        string tagName = "";
                        if (node["TagName"] != null)
                        {
                            tagName = node["TagName"].Attributes["Value"].Value;
                        }

                        // The tag comparison ignores case, so "A" and "SPAN" also qualify. The
                        // checkbox state is read from the UI thread for each child, and the check
                        // is skipped for children that have no TagName element.
                        if ((OnUiThread(() => chkChangeLinkToButton.Checked) && tagName.ToLower() == "a") || (OnUiThread(() => chkChangeSpanToButton.Checked) && tagName.ToLower() == "span"))
                        {
                            if (node.HasAttribute("Name") && node.Attributes["Name"].Value != null)
                            {
                                string name = node.Attributes["Name"].Value.ToLower();

                                // The box that is read depends on the tag. The default "btn,
                                // button" yields "btn" and "button" after Trim, so a control named
                                // "S_SaveBtn" (lower-cased to "s_savebtn") matches. An empty box
                                // gives one empty fragment, which every name contains.
                                string[] fragments = OnUiThread(() => (tagName.ToLower() == "span" ? txtSpanToButtonNameFragments : txtLinkToButtonNameFragments).Text).Split(',');

                                bool contains = false;

                                foreach (string fragment in fragments)
                                {
                                    if (name.Contains(fragment.Trim().ToLower()))
                                    {
                                        contains = true;
                                        break;
                                    }
                                        
                                }

                                if (contains)
                                {
                                    // The new element gets a copy of the child elements through
                                    // InnerXml, and the old node's attributes are moved across,
                                    // leaving the old node bare until it is removed after the
                                    // loop.
                                    XmlElement newButton = doc.CreateElement("RaltaRix.Adapters.Web.Controls.BasicButton");

                                    // Move all the existing subelements to the new type
                                    newButton.InnerXml = node.InnerXml;

                                    // Copy Attributes from old to new
                                    while (node.HasAttributes) newButton.SetAttributeNode(node.RemoveAttributeNode(node.Attributes[0]));

                                    // Update 'TagName' value
                                    newButton["TagName"].Attributes["Value"].Value = "BUTTON";

                                    // Update 'TargetTypeString' value
                                    newButton["TargetTypeString"].Attributes["Value"].Value = "RaltaRix.Adapters.Web.HtmlButtonElement";

                                    // If there is an ElementIdMatchRule defined ending in '_mb', we need to change it to '_ctrl'
                                    if (newButton["ElementId"] != null && newButton["ElementId"].HasAttribute("Value"))
                                    {
                                        // Only a trailing "_mb" in any case is rewritten. For
                                        // example, "Save_MB" loses three characters and becomes
                                        // "Save_Ctrl". The ElementIdMatchRule text is changed only
                                        // when the ElementId itself ended in "_mb".
                                        string oldId = newButton["ElementId"].Attributes["Value"].Value;

                                        if (!string.IsNullOrEmpty(oldId) && oldId.ToLower().EndsWith("_mb"))
                                        {
                                            oldId = oldId.Substring(0, oldId.Length - 3);
                                            oldId += "_Ctrl";

                                            // Update ElementId
                                            newButton["ElementId"].Attributes["Value"].Value = oldId;

                                            // Now may also change an ElementIdMatchRule defined in the Items
                                            XmlNode elementIdMatchRuleNode = newButton.SelectSingleNode("./Content[@Name=\"MatchRules\"]/Items/RaltaRix.Adapters.Web.MatchRules.ElementIdMatchRule");
                                            if (elementIdMatchRuleNode != null && elementIdMatchRuleNode["Text"] != null && elementIdMatchRuleNode["Text"].HasAttribute("Value"))
                                            {
                                                string matchRuleString = elementIdMatchRuleNode["Text"].Attributes["Value"].Value;

                                                if (!string.IsNullOrEmpty(matchRuleString) && matchRuleString.ToLower().EndsWith("_mb"))
                                                {
                                                    matchRuleString = matchRuleString.Substring(0, matchRuleString.Length - 3);
                                                    matchRuleString += "_Ctrl";

                                                    // Update the MatchRule string;
                                                    elementIdMatchRuleNode["Text"].Attributes["Value"].Value = matchRuleString;
                                                }
                                            }
                                        }
                                    }

                                    // Add the new button to our list
                                    spansToRemove.Add(node);
                                    // The replacement goes to the end of Items, so converted
                                    // buttons move after the other controls of that container.
                                    buttonsToAdd.Add(newButton);
                                }
                            }
                        }


                        // *******************************************
                        // Handle SiebelLists

                        if (node.Name == "RaltaRix.Adapters.Siebel.SiebelList")
                        {
                            // Assumes TagName and TargetTypeString child elements exist on every
                            // list element; the same holds for nav controls and the generic case
                            // below.
                            node["TagName"].Attributes["Value"].Value = "DIV";
                            node["TargetTypeString"].Attributes["Value"].Value = "RaltaRix.Adapters.Siebel.SiebelOpenUI.SiebelOpenUIHtmlTarget, RaltaRix.Adapters.Siebel";

                            libraryObjectHandled = true;

                            LogItemProcessed($"   Updated SiebelList [{node.Attributes["Name"].Value}]");

                            CheckForWindowChildren(node);
                        }

                        // *******************************************
                        // Handle any NavControls (we may remove some of them later)

                        if (node.Name == "RaltaRix.Adapters.Siebel.SiebelNavControl")
                        {
                            node["TagName"].Attributes["Value"].Value = "DIV";
                            node["TargetTypeString"].Attributes["Value"].Value = "RaltaRix.Adapters.Siebel.SiebelOpenUI.SiebelOpenUINavTarget, RaltaRix.Adapters.Siebel";

                            // The ElementId is compared case-insensitively. "s_vctrl" becomes
                            // "s_vctrl_div", and every non-empty ElementIdMatchRule text under the
                            // control gets the same suffix.
                            string elementId = node["ElementId"].Attributes["Value"].Value;

                            // If this is a NavControl for the View, we need to update its ElementID to include '_div' appended
                            if (string.Compare(elementId, "s_vctrl", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(elementId, "s_vis", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                node["ElementId"].Attributes["Value"].Value = elementId + "_div";

                                LogItemProcessed($"   Updated detail SiebelNavControl [{node.Attributes["Name"].Value}].  Changed ElementId from {elementId} to {elementId}_div");

                                // Also need to update any ElementIdMatchRule
                                XmlNodeList matchRuleNodes = node.SelectNodes("./Content[@Name=\"MatchRules\"]/Items/RaltaRix.Adapters.Web.MatchRules.ElementIdMatchRule");
                                foreach (XmlNode matchRuleNode in matchRuleNodes)
                                {
                                    string matchRuleString = matchRuleNode["Text"].Attributes["Value"].Value;
                                    // Only update if user hasn't set it as something else
                                    if (!string.IsNullOrEmpty(matchRuleString))
                                    {
                                        matchRuleString = matchRuleString + "_div";
                                        matchRuleNode["Text"].Attributes["Value"].Value = matchRuleString;

                                        LogItemProcessed($"   Updated detail SiebelNavControl [{node.Attributes["Name"].Value}].  Added '_div' to ElementIdMatchRule Text");
                                    }
                                }

                            }
                            else if (string.Compare(elementId, "s_sctrl", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // This is the Screen (applet) control. It will be removed from the View and added to the main WebPage
                                hiddenScreenNavControl = node;
                            }

                            // Check SiebelNavItems for an out-of-date Data property
                            XmlNodeList navItemNodes = node.SelectNodes("./Content[@Name=\"Controls\"]/Items/RaltaRix.Adapters.Siebel.SiebelNavItem");

                            // Each nav item's Data value is only reported as a follow-up; it is
                            // not changed.
                            foreach (XmlNode navItemNode in navItemNodes)
                            {
                                string data = navItemNode["Data"].Attributes["Value"].Value;
                                LogFollowup($"SiebelNavItem [{navItemNode.Attributes["Name"].Value}] Data property is no longer valid in OpenUI and must be changed manually.  Current Data value=\"{data}\"");
                            }
                            
                            CheckForWindowChildren(node);

                            // Set after the nav handling, so the generic branch below does not
                            // rewrite this control's TagName and TargetTypeString to INPUT.
                            libraryObjectHandled = true;
                        }

                        // *******************************************
                        // Handle the rest of the Siebel library controls so they are now HTML Elements

                        if (!libraryObjectHandled && node.Name.Contains("RaltaRix.Adapters.Siebel"))
                        {
                            string[] split = node.Name.Split('.');
                            // Only the last dotted segment is used, for the log:
                            // "RaltaRix.Adapters.Siebel.SiebelButton" gives "SiebelButton".
                            string name = split[split.Length - 1];

                            // Any other element whose tag contains the library prefix becomes an
                            // INPUT with the control target type.
                            node["TagName"].Attributes["Value"].Value = "INPUT";
                            node["TargetTypeString"].Attributes["Value"].Value = "RaltaRix.Adapters.Siebel.SiebelOpenUI.SiebelOpenUIControlTarget, RaltaRix.Adapters.Siebel";

                            LogItemProcessed($"   Updated {name} [{node.Attributes["Name"].Value}]");

                            CheckForWindowChildren(node);
                        }
                    }

                    ///////////////////////////////
                    // Process collected objects //
                    ///////////////////////////////

                    // Remove the Screen NavControl from this View (we'll add it later)
                    if (hiddenScreenNavControl != null && !foundHiddenScreenNavControl)
                    {
                        // Runs before the page is cloned into its view, so the view copy no longer
                        // contains the screen nav control. Later pages never remove one, because
                        // the flag is already set.
                        itemsNode2.RemoveChild(hiddenScreenNavControl);
                        LogItemProcessed($"   Removed screen NavControl [{hiddenScreenNavControl.Attributes["Name"].Value}] from View.  It will be added to the new top-level WebPage");
                        foundHiddenScreenNavControl = true;
                    }

                    foreach (XmlNode n in spansToRemove)
                    {
                        itemsNode2.RemoveChild(n);
                    }

                    // For each new button, every ControlChildrenMatchRule in the whole document is
                    // searched, so a reference in another page is also updated.
                    foreach (XmlNode n in buttonsToAdd)
                    {
                        itemsNode2.AppendChild(n);
                        string newButtonName = n.Attributes["Name"].Value;
                        LogItemProcessed($"   Replaced Link/Span control [{newButtonName}] with a Button control");

                        // Now we need to see if the new button appeared in any ControlChildrenMatchRule's
                        // Children; if so, we have to change the type of those references too
                        XmlNodeList controlChildrenNodes = doc.GetElementsByTagName("RaltaRix.Adapters.MatchRules.ControlChildrenMatchRule");

                        foreach (XmlNode controlChildrenNode in controlChildrenNodes)
                        {
                            XmlNodeList childrenItems = controlChildrenNode.SelectNodes("./Content[@Name=\"Children\"]/Items");

                            // Only the first Content named "Children" with an Items element is
                            // examined in each rule.
                            if (childrenItems.Count > 0)
                            {
                                XmlNode children = childrenItems[0];

                                foreach (XmlElement childControl in children.ChildNodes)
                                {
                                    // Names are compared case-insensitively, and only Link or
                                    // WebControl references are replaced. After one replacement
                                    // the loop breaks, which also stops it from enumerating
                                    // children that were just changed.
                                    if (childControl.Attributes["Name"] != null && String.Compare(childControl.Attributes["Name"].Value, newButtonName, StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        if (childControl.Name == "RaltaRix.Adapters.Web.Controls.Link" || childControl.Name == "RaltaRix.Adapters.Web.Controls.WebControl")
                                        {
                                            // Unlike the control itself, only the attributes move
                                            // to the new reference element; any child elements of
                                            // the old reference are dropped with it.
                                            XmlElement newButton = doc.CreateElement("RaltaRix.Adapters.Web.Controls.BasicButton");

                                            // Copy Attributes from old to new
                                            while (childControl.HasAttributes) newButton.SetAttributeNode(childControl.RemoveAttributeNode(childControl.Attributes[0]));

                                            childControl.ParentNode.AppendChild(newButton);
                                            childControl.ParentNode.RemoveChild(childControl);

                                            LogItemProcessed($"   Updated ControlChildrenMatchRule [{controlChildrenNode.Attributes["Name"].Value}]: Changed child control [{newButton.Attributes["Name"].Value}] type from Link/Span to Button");

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                /////////////////////////////////////////////////////////
                // Create an OpenUIViewControl and move stuff into it. //
                /////////////////////////////////////////////////////////

                XmlNode viewNode = doc.CreateElement("RaltaRix.Adapters.Siebel.SiebelOpenUI.SiebelOpenUIViewControl");

                // Move the attributes to new Type
                foreach (XmlAttribute attr in webPageNode.Attributes)
                {
                    // The attributes and children are deep-cloned, so the view carries every
                    // in-place edit made above. The original page is then removed, and the clones
                    // are held in viewNodes until the wrapper page exists.
                    XmlAttribute newAttr = attr.CloneNode(true) as XmlAttribute;
                    viewNode.Attributes.Append(newAttr);
                }

                // Move the elements to new type (make them not siblings)
                foreach (XmlNode child in webPageNode.ChildNodes)
                {
                    XmlNode cloned = child.CloneNode(true);
                    viewNode.AppendChild(cloned);
                }

                // Uses this page's own parent, which was just captured, so the page is removed
                // from wherever it sat in the tree.
                topLevelParentNode.RemoveChild(webPageNode);

                viewNodes.Add(viewNode);

                // Progress is reported only on every tenth page, and the percentage uses integer
                // division over the qualifying-page count.
                if (pageCount % 10 == 0)
                {
                    int progress = (pageCount * 100) / totalCount;
                    backgroundWorker1.ReportProgress(progress);
                }

                pageCount++;
            }

            
            //////////////////////////////////////////
            // Create new top-level WebPage control //
            //////////////////////////////////////////

            if (topLevelParentNode != null)
            {
                // The page name is read from the box twice, once for this log line and once for
                // the attribute, so both reflect the box's text at that moment.
                LogItemProcessed($"Adding top-level Global WebPage control with name [{OnUiThread(() => topPageName.Text)}]");

                XmlElement topLevelWebPage = doc.CreateElement("RaltaRix.Adapters.Web.Controls.WebPage");
                topLevelWebPage.SetAttribute("Name", OnUiThread(() => topPageName.Text));
                topLevelWebPage.SetAttribute("Id", WEBPAGE_ID);

                // These five property elements hold the fixed WEBPAGE_ values, and they are
                // appended before the Content elements in the order shown below.
                XmlElement dummyProp = doc.CreateElement("DummyPropertyToDetectReplaceUndo");
                dummyProp.SetAttribute("Value", WEBPAGE_DUMMY);

                XmlElement forwardProp = doc.CreateElement("ForwardObjectExplorerEvent");
                forwardProp.SetAttribute("Value", WEBPAGE_FORWARD);

                XmlElement globalProp = doc.CreateElement("IsGlobal");
                globalProp.SetAttribute("Value", WEBPAGE_IS_GLOBAL);

                XmlElement matchIndexProp = doc.CreateElement("MatchingIndex");
                matchIndexProp.SetAttribute("Value", WEBPAGE_MATCHING_INDEX);

                XmlElement targetTypeProp = doc.CreateElement("TargetTypeString");
                targetTypeProp.SetAttribute("Value", WEBPAGE_TYPE_STRING);

                XmlElement contentViews = doc.CreateElement("Content");
                contentViews.SetAttribute("Name", "Controls");
                contentViews.AppendChild(doc.CreateElement("Items"));

                // The views keep the order in which their pages were found in the document.
                foreach (XmlNode viewNode in viewNodes)
                {
                    LogItemProcessed($"   Adding View [{viewNode.Attributes["Name"].Value}]");

                    contentViews["Items"].AppendChild(viewNode);
                }

                // For Desktop apps the header bar is maintained and this screen the highest level nav control at the very top right
                if (hiddenScreenNavControl != null)
                {
                    LogItemProcessed($"   Adding screen NavControl [{hiddenScreenNavControl.Attributes["Name"].Value}]");

                    contentViews["Items"].AppendChild(hiddenScreenNavControl);
                }

                // Add a DocumentUrlMatchRule
                XmlElement contentMatchRules = doc.CreateElement("Content");
                contentMatchRules.SetAttribute("Name", "MatchRules");
                contentMatchRules.AppendChild(doc.CreateElement("Items"));

                // Name and Id come from the disabled boxes, which only GenerateMainWebPageValues
                // fills, so without a file chosen through the dialog they are written as empty
                // strings.
                XmlElement matchRule = doc.CreateElement("RaltaRix.Adapters.Web.MatchRules.DocumentUrlMatchRule");
                matchRule.SetAttribute("Name", OnUiThread(() => matchRuleName.Text));
                matchRule.SetAttribute("Id", OnUiThread(() => matchRuleID.Text));

                XmlElement fragmentItem = doc.CreateElement("Fragment");
                fragmentItem.SetAttribute("Value", OnUiThread(() => matchRuleFragment.Text));

                XmlElement hostItem = doc.CreateElement("Host");
                hostItem.SetAttribute("Value", OnUiThread(() => matchRuleHost.Text));

                XmlElement pathItem = doc.CreateElement("Path");
                pathItem.SetAttribute("Value", OnUiThread(() => matchRulePath.Text));

                XmlElement portItem = doc.CreateElement("Port");
                portItem.SetAttribute("Value", OnUiThread(() => matchRulePort.Text));

                XmlElement queryItem = doc.CreateElement("Query");
                queryItem.SetAttribute("Value", OnUiThread(() => matchRuleQuery.Text));

                XmlElement schemeItem = doc.CreateElement("Scheme");
                schemeItem.SetAttribute("Value", OnUiThread(() => matchRuleScheme.Text));

                // Logs only host, path and port, read back from the elements just built.
                LogItemProcessed($"   Adding DocumentUrlMatchRule.  Host={hostItem.GetAttribute("Value")}, Path={pathItem.GetAttribute("Value")}, Port={portItem.GetAttribute("Value")}");

                matchRule.AppendChild(fragmentItem);
                matchRule.AppendChild(hostItem);
                matchRule.AppendChild(pathItem);
                matchRule.AppendChild(portItem);
                matchRule.AppendChild(queryItem);
                matchRule.AppendChild(schemeItem);

                contentMatchRules["Items"].AppendChild(matchRule);


                topLevelWebPage.AppendChild(dummyProp);
                topLevelWebPage.AppendChild(forwardProp);
                topLevelWebPage.AppendChild(globalProp);
                topLevelWebPage.AppendChild(matchIndexProp);
                topLevelWebPage.AppendChild(targetTypeProp);
                topLevelWebPage.AppendChild(contentViews);
                topLevelWebPage.AppendChild(contentMatchRules);

                topLevelParentNode.AppendChild(topLevelWebPage);

                // For example, "C:\data\Adapter.os" is saved as "C:\data\Adapter-converted.os". An
                // existing file of that name is overwritten.
                string filename = Path.GetFileNameWithoutExtension(fullFilePath) + "-converted" + ".os";
                string filePath = Path.GetDirectoryName(fullFilePath);

                mConvertedFileFullName = filePath + "\\" + filename;

                doc.Save(mConvertedFileFullName);

                LogItemProcessed($"Converted adapter file saved as {mConvertedFileFullName}");

                LogFollowup("Some SiebelControls may require an additional SiebelOpenUIControlAppletMatchRule if the SiebelControlNameMatchRule isn't sufficient to uniquely match the control in OpenUI");
                LogFollowup("Some View controls may require an additional SiebelOpenUINameMatchRule if the SiebelOpenUITitelMatchRule isn't sufficient to uniquely match the view in OpenUI");

                // Reached only when at least one page was converted; the completion handler sets
                // the bar to 100 either way.
                backgroundWorker1.ReportProgress(100);
            }
        }

        /// <summary>
        /// Any exception in the conversion is caught here, so RunWorkerCompleted never sees an
        /// Error and only the Cancelled flag distinguishes failure.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ConvertHIAdapterToOpenUI();
            }
            catch(Exception ex)
            {
                // Setting Cancel on the DoWork arguments makes RunWorkerCompleted receive
                // Cancelled = true, which hides the progress bar instead of opening the results
                // window a second time.
                e.Cancel = true;
                // The message box is modal on the worker thread, so the worker, and with it
                // RunWorkerCompleted, waits until the user closes it.
                MessageBox.Show($"Exception thrown during conversion ({ex.Message}).  See log viewer for additional details", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Logging and showing results are posted to the UI thread, so the exception text
                // and stack trace join the messages already collected before the results window
                // opens.
                this.BeginInvoke((Action)(() => {
                    LogException(ex);
                    ShowConversionResults();
                }));
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns, whether or not any file was saved.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(e.Cancelled)
            {
                progressBar1.Visible = false;
                progressBar1.Value = 0;
                return;
            }
            
            progressBar1.Value = 100;
            // The one-second pause runs on a pool thread, so the UI stays responsive while the
            // full bar is shown. ShowConversionResults then marshals itself back to the UI thread.
            ThreadPool.QueueUserWorkItem((o) => {
                Thread.Sleep(1000);
                ShowConversionResults();
            });
            
        }

        /// <summary>
        /// Only direct children under the control's "Controls" Items are checked. Each child whose
        /// TargetTypeString contains the Windows adapter namespace adds a separate follow-up note,
        /// so one control can be reported several times.
        /// </summary>
        private void CheckForWindowChildren(XmlNode siebelObject)
        {
            XmlNodeList itemNodes = siebelObject.SelectNodes("./Content[@Name=\"Controls\"]/Items/*");
            foreach (XmlNode itemNode in itemNodes)
            {
                if (itemNode["TargetTypeString"] != null)
                {
                    string value = itemNode["TargetTypeString"].Attributes["Value"].Value;
                    if (value.Contains("RaltaRix.Adapters.Windows"))
                    {
                        LogFollowup($"Siebel control [{siebelObject.Attributes["Name"].Value}] contains one or more Window child controls.  These are no longer valid in OpenUI and must not be used in automations");
                    }
                }
            }
        }

        private void ShowConversionResults()
        {
            // Called from the worker's exception path and from a pool thread, so it re-posts
            // itself to the UI thread, where the window must be created.
            if(this.InvokeRequired)
            {
                this.BeginInvoke((Action)(() =>
                {
                    ShowConversionResults();
                }));
                return;
            }
            // The window receives the form's own list objects, which the next conversion run
            // clears and refills.
            mResultsForm = new ConversionResults(mItemsProcessed, mErrors, mFollowup);
            mResultsForm.Show();
        }

        /// <summary>
        /// Control.Invoke blocks the worker until the delegate has run on the UI thread, then
        /// returns its result as an object, which is cast back to T.
        /// </summary>
        private T OnUiThread<T>(Func<T> read)
        {
            return (T)Invoke(read);
        }

        /// <summary>
        /// These helpers only append to the lists and are called from whichever thread is running
        /// the conversion at the time.
        /// </summary>
        private void LogItemProcessed(string itemInfo)
        {
            mItemsProcessed.Add(itemInfo);
        }

        private void LogError(string errorInfo)
        {
            mErrors.Add(errorInfo);
        }

        /// <summary>
        /// Adds two entries, the message and then the stack trace, so one exception appears as two
        /// lines in the error list.
        /// </summary>
        private void LogException(Exception ex)
        {
            mErrors.Add($"Exception: {ex.Message}");
            mErrors.Add(ex.StackTrace);
        }

        private void LogFollowup(string followupInfo)
        {
            mFollowup.Add(followupInfo);
        }
    }
}

using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using RaltaRix.Adapters.Xray;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Encapsulates common behavior used by web control designers
    /// </summary>
    public static class WebControlDesignerHelper
    {
        #region Public Constants
        /// <summary>
        /// The Fix Parent designer verb name
        /// </summary>
        public static readonly string FIX_PARENT_VERB = "Fix &Parent";

        /// <summary>
        /// The Fix Children designer verb name
        /// </summary>
        public static readonly string FIX_CHILDREN_VERB = "Fix &Children";

        /// <summary>
        /// The Make Container designer verb name
        /// </summary>
        public static readonly string MAKE_CONTAINER_VERB = "&Make Container";

        /// <summary>
        /// The Make Non Container designer verb name
        /// </summary>
        public static readonly string MAKE_NON_CONTAINER_VERB = "Make &Non-container";

        #endregion

        #region Private Members
        /// <summary>
        /// Spaces per nesting level. For example, level 2 gives 6 spaces.
        /// </summary>
        private const int INDENT_SIZE = 3;
        /// <summary>
        /// Only this exact CR LF pair is stripped from the start of the input. The plain formatter
        /// uses Environment.NewLine instead.
        /// </summary>
        private const string NEW_LINE = "\r\n";
        #endregion

        #region Public Members
        /// <summary>
        /// Re-parents the children of the given element target to the parent's parent
        /// </summary>
        /// <param name="elementTarget">The target whose children to re-parent</param>
        /// <param name="targetDesignerContainer">The target designer container</param>
        public static void FixChildren(ICommonWebTarget elementTarget, ITargetDesignerContainer targetDesignerContainer)
        {
            // Same as the overload below, but the count of moved children is discarded.
            int childrenFixed;
            FixChildren(elementTarget, targetDesignerContainer, out childrenFixed);
        }

        /// <summary>
        /// Re-parents the children of the given element target to the nearest target container representation
        /// </summary>
        /// <param name="elementTarget">The target whose children to re-parent</param>
        /// <param name="targetDesignerContainer">The target designer container</param>
        /// <param name="childrenFixed">The number of children fixed</param>
        public static void FixChildren(ICommonWebTarget elementTarget, ITargetDesignerContainer targetDesignerContainer, out int childrenFixed)
        {
            // Validate
            if (elementTarget == null)
            {
                throw new ArgumentNullException("elementTarget");
            }

            if (targetDesignerContainer == null)
            {
                throw new ArgumentNullException("targetDesignerContainer");
            }

            // Set before the early return so the out value is 0 when the control has no parent.
            childrenFixed = 0;

            // Make sure this is control is parented
            IControl sibling = elementTarget.Control?.Parent;
            // Despite its name, this holds the element's parent control. Its Controls are the
            // element's siblings.
            if (sibling == null)
            {
                return;
            }

            // Iterate through sibling controls
            for (int i = sibling.Controls.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards because FixParent removes controls from this same
                // collection. A forward walk would skip the control after each one removed.
                IControl siblingControl = sibling.Controls[i];

                // Skip self
                if (siblingControl == elementTarget.Control)
                {
                    continue;
                }

                // Skip non-element targets
                ICommonWebTarget siblingElementTarget = siblingControl.Target as ICommonWebTarget;
                if (siblingElementTarget == null)
                {
                    continue;
                }

                // Fix if parented to any but the nearest parent regardless of being the nearest is dictated in FixParent
                if (FixParent(siblingElementTarget, targetDesignerContainer))
                {
                    // Counts only the siblings that were actually moved, not every sibling
                    // checked.
                    childrenFixed++;
                }
            }

            // Notify that the adapter changed
            targetDesignerContainer.GetService<IComponentChangeService>(true)?.OnComponentChanged(
                elementTarget.Control.Adapter, null, null, null);
        }

        /// <summary>
        /// Re-parents the target's control to the nearest target container representation
        /// </summary>
        /// <param name="elementTarget">The target to re-parent</param>
        /// <param name="targetDesignerContainer">The target designer container</param>
        /// <returns><c>true</c> if re-parented; <c>false</c> otherwise</returns>
        public static bool FixParent(ICommonWebTarget elementTarget, ITargetDesignerContainer targetDesignerContainer)
        {
            // Check whether we need to fix parent
            ITarget actualParentTarget;
            // This throws ApplicationException when the element has no control or its control has
            // no parent. When it returns false, actualParentTarget is never null.
            if (IsParentCorrect(elementTarget, targetDesignerContainer, out actualParentTarget))
            {
                return false;
            }

            // Make sure we got the new parent
            if (actualParentTarget.Control == null)
            {
                // The nearest container exists but has no control to move into, so the element
                // stays where it is.
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, "Cannot FixParent because parentTarget.Control is null");
                return false;
            }

            if (elementTarget.Control == null)
            {
                throw new ApplicationException("No control associated with Element target.");
            }

            if (elementTarget.Control.Parent == null)
            {
                throw new ApplicationException("Element has not parent control.");
            }

            // Remove associated control from old parent
            IControl oldParent = elementTarget.Control.Parent;
            // The control is removed before it is added so it is never listed under two parents at
            // once.
            oldParent.Controls.Remove(elementTarget.Control);

            // Add it to the new parent
            actualParentTarget.Control.Controls.Add(elementTarget.Control);

            // Notify component change service that Parent property has changed
            PropertyDescriptor property = TypeDescriptor.GetProperties(elementTarget.Control.GetType())["Parent"];
            // Passes the old and new parent so listeners see both values of the Parent change.
            targetDesignerContainer.GetService<IComponentChangeService>(true)?.OnComponentChanged(elementTarget.Control, property, oldParent, actualParentTarget.Control);

            // Indicate that we fixed parent
            return true;
        }

        /// <summary>
        /// Determines whether the target's parent is correct
        /// </summary>
        /// <param name="elementTarget">The target to check</param>
        /// <param name="targetDesignerContainer">The target designer container</param>
        /// <returns><c>true</c> if the parent is correct; <c>false</c> otherwise</returns>
        public static bool IsParentCorrect(ICommonWebTarget elementTarget, ITargetDesignerContainer targetDesignerContainer)
        {
            ITarget actualParentTarget;
            return IsParentCorrect(elementTarget, targetDesignerContainer, out actualParentTarget);
        }

        /// <summary>
        /// Determines whether the target's parent is correct
        /// </summary>
        /// <param name="elementTarget">The target to check</param>
        /// <param name="targetDesignerContainer">The target designer container</param>
        /// <param name="actualParentTarget">The proper parent target</param>
        /// <returns><c>true</c> if the parent is correct; <c>false</c> otherwise</returns>
        public static bool IsParentCorrect(ICommonWebTarget elementTarget, ITargetDesignerContainer targetDesignerContainer, out ITarget actualParentTarget)
        {
            // Validation
            if (elementTarget == null)
            {
                throw new ArgumentNullException("elementTarget");
            }

            if (elementTarget.Control == null)
            {
                throw new ApplicationException("There is no Control associated with this ElementTarget.");
            }

            if (elementTarget.Control.Parent == null)
            {
                throw new ApplicationException("Control does not have parent.");
            }

            // Find relative parent
            actualParentTarget = GetParentTargetContainer(elementTarget, targetDesignerContainer);

            // If we didn't find a relative parent then this is ok as it's parented to form
            if (actualParentTarget == null)
            {
                // No container ancestor means any current parent is accepted.
                return true;
            }

            // If the parent that was found it not a control then not ok
            if (actualParentTarget.Control == null)
            {
                // A container with no control can never equal the current parent, so this counts
                // as incorrect.
                return false;
            }

            // Do the controls match
            return actualParentTarget.Control == elementTarget.Control.Parent;
        }

        /// <summary>
        /// Gets the nearest container target representation of for the given elementTarget
        /// </summary>
        /// <param name="elementTarget">The target whose nearest container target representation to retrieve</param>
        /// <param name="targetDesignerContainer">The target designer container</param>
        /// <returns>The target representation of the nearest relative parent or null if there does not exist one</returns>
        public static ITarget GetParentTargetContainer(ICommonWebTarget elementTarget, ITargetDesignerContainer targetDesignerContainer)
        {
            // Validation
            if (elementTarget == null)
            {
                throw new ArgumentNullException(nameof(elementTarget));
            }

            if (targetDesignerContainer == null)
            {
                throw new ArgumentNullException(nameof(targetDesignerContainer));
            }

            // Find relative parent
            for (ICommonWebTarget parent = elementTarget.ParentElement;
                parent != null;
                parent = parent.ParentElement)
            {
                // Quick Check to make sure this is a container
                if (parent.IsContainer)
                {
                    // The walk starts at the direct parent element, so the nearest container wins
                    // over any outer one.
                    return parent;
                }

                // This is a fallback for when the target's own flag is false. Either flag marks
                // the ancestor as a container.
                IHierarchyControl hierarchyControl = parent.Control as IHierarchyControl;
                if (hierarchyControl != null && hierarchyControl.IsContainer)
                {
                    return parent;
                }
            }

            // No ancestor is a container.
            return null;
        }

        /// <summary>
        /// Makes the given element target a container
        /// </summary>
        /// <param name="elementTarget">The target to make a container</param>
        /// <param name="serviceProvider">The service provider</param>
        public static void MakeContainer(ICommonWebTarget elementTarget, IServiceProvider serviceProvider)
        {
            // Validation
            if (elementTarget == null)
            {
                throw new ArgumentNullException(nameof(elementTarget));
            }

            if (elementTarget.Control == null)
            {
                throw new ApplicationException("There is no Control associated with this ElementTarget.");
            }

            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            // Is this a hierarchy control?
            IHierarchyControl hierarchyControl = elementTarget.Control as IHierarchyControl;
            if (hierarchyControl == null)
            {
                // Controls that are not hierarchy controls are ignored silently here, while
                // MakeNonContainer throws for them.
                return;
            }

            // See if this is already a container
            if (hierarchyControl.IsContainer && !((IXrayHost)elementTarget.Control.Adapter).EnableXrayVision)
            {
                // When the adapter has xray vision on, this goes ahead even for an existing
                // container and gathers children again. The cast throws InvalidCastException if
                // the adapter is not an IXrayHost.
                return;
            }

            // Flip on container flag
            hierarchyControl.IsContainer = true;

            // Do we have a parent (to the AdapterForm) - quit if now
            if (elementTarget.Control.Parent == null)
            {
                // The container flag is already set at this point. An unparented control still
                // becomes a container, but no children are moved.
                return;
            }

            // Iterate through all controls - find ones not parented to us that belong to us now
            List<IControl> childControlsToParent = new List<IControl>();
            // Children are collected first and moved afterwards, because moving them inside this
            // loop would change the collection being enumerated.
            foreach (IControl siblingControl in elementTarget.Control.Parent.Controls)
            {
                bool isChildTarget = false;
                // Ignore self and unbound controls
                if (siblingControl != elementTarget.Control && siblingControl.Target != null)
                {
                    // This walks up each sibling's ancestor chain, so a sibling is claimed when
                    // this element is any ancestor. For example, a sibling whose target is a
                    // grandchild is moved too.
                    for (ICommonWebTarget siblingElementTarget = siblingControl.Target as ICommonWebTarget;
                    siblingElementTarget != null; siblingElementTarget = siblingElementTarget.ParentElement)
                    {
                        if (siblingElementTarget == elementTarget)
                        {
                            isChildTarget = true;
                            break;
                        }
                    }

                    if (isChildTarget)
                    {
                        childControlsToParent.Add(siblingControl);
                    }
                }
            }

            // Get component change service
            IComponentChangeService componentChangeService = serviceProvider.GetService<IComponentChangeService>(true);

            // Reparent
            foreach (IControl childControlToParent in childControlsToParent)
            {
                // Remove it from it's current parent
                childControlToParent.Parent.Controls.Remove(childControlToParent);

                // Add it to this parent and update it's control's parent
                elementTarget.Control.Controls.Add(childControlToParent);
                // Parent is assigned explicitly after Add rather than relying on Add to set it.
                childControlToParent.Parent = elementTarget.Control;

                // Notify component change service that Parent property has changed
                componentChangeService.OnComponentChanged(childControlToParent, null, null, null);

                // Notify component change service that Controls property has changed
                PropertyDescriptor controlsProperty = TypeDescriptor.CreateProperty(elementTarget.Control.GetType(), "Controls", typeof(ControlList));
                // Reports a Controls change on this element once per moved child, with 0 as the
                // old value.
                componentChangeService.OnComponentChanged(elementTarget.Control, controlsProperty, 0, null);

            }

            // Update the control
            elementTarget.Control.TreatAsNonContainer = false;

            // Update the designer
            TargetDesignerContainer targetDesignerContainer = serviceProvider as TargetDesignerContainer;
            // The adapter-wide change notice is raised only when the provider is a
            // TargetDesignerContainer.
            if (targetDesignerContainer != null)
            {
                // Update designer
                targetDesignerContainer.GetService<IComponentChangeService>(true)?.OnComponentChanged(
                    elementTarget.Control.Adapter, null, null, null);
            }
        }

        /// <summary>
        /// Makes the given element target a non-container
        /// </summary>
        /// <param name="elementTarget">The target to make a non-container</param>
        /// <param name="serviceProvider">The service provider</param>
        public static void MakeNonContainer(ICommonWebTarget elementTarget, IServiceProvider serviceProvider)
        {
            // Validation
            if (elementTarget == null)
            {
                throw new ArgumentNullException(nameof(elementTarget));
            }

            if (elementTarget.Control == null)
            {
                throw new ApplicationException("There is no Control associated with this ElementTarget.");
            }

            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            // Is this a hierarchy control?
            IHierarchyControl hierarchyControl = elementTarget.Control as IHierarchyControl;
            if (hierarchyControl == null)
            {
                // Unlike MakeContainer, a control that is not a hierarchy control is an error
                // here.
                throw new ApplicationException("ElementTarget's Control is not an IHierarchyControl.");
            }

            // See if this is not a container
            if (!hierarchyControl.IsContainer)
            {
                // A control that is already a non-container needs nothing done.
                return;
            }

            // Quit if not parented appropriately
            if (elementTarget.Control.Parent == null)
            {
                return;
            }

            // Parent children to this control's parent
            IControl targetControlParent = elementTarget.Control.Parent;

            // Validation - make sure the parent is correct
            if (targetControlParent == null)
            {
                throw new ApplicationException("Control is not parented.");
            }

            // Get component change service
            IComponentChangeService componentChangeService = serviceProvider.GetService<IComponentChangeService>(true);

            // Move the children to the parent
            foreach (IControl childContol in elementTarget.Control.Controls)
            {
                // Add it to the parent
                targetControlParent.Controls.Add(childContol);

                // Notif that the parent has changed
                childContol.Parent = targetControlParent;
                // Each child's Parent is set to the new parent and reported, then the parent's
                // Controls change is reported.
                componentChangeService.OnComponentChanged(childContol, null, null, null);


                // Notify that the count has changed
                PropertyDescriptor controlsProperty = TypeDescriptor.CreateProperty(targetControlParent.GetType(), "Controls", typeof(ControlList));
                componentChangeService.OnComponentChanged(targetControlParent, controlsProperty, 0, null);
            }

            // Update the control
            elementTarget.Control.TreatAsNonContainer = true;
            // This list is emptied only after the loop. Removing children inside the foreach would
            // change the collection being enumerated.
            elementTarget.Control.Controls.Clear();

            // Update the container control
            hierarchyControl.IsContainer = false;
        }

        /// <summary>
        /// Formats the given html as rich text using the given color profile and returns the <see cref="RichTextBox"/> RTF representation of the formatted HTML.
        /// </summary>
        /// <param name="html">The html content</param>
        /// <param name="stripChildren">if set to <c>true</c> strip out any child element of the root node.</param>
        /// <param name="colorProfile">The html color profile.</param>
        /// <returns>The <see cref="RichTextBox"/> RTF representation of the formatted HTML content.</returns>
        public static string FormatHtmlAsRichText(string html, bool stripChildren, HtmlColorProfile colorProfile)
        {
            string plainText;
            return FormatHtmlAsRichText(html, stripChildren, colorProfile, out plainText);
        }

        /// <summary>
        /// Formats the given html as rich text using the given color profile and returns the <see cref="RichTextBox"/> RTF representation of the formatted HTML and the plain text rep of the
        /// formatted content.
        /// </summary>
        /// <param name="html">The html content</param>
        /// <param name="stripChildren">if set to <c>true</c> strip out any child element of the root node.</param>
        /// <param name="colorProfile">The html color profile.</param>
        /// <param name="plainText">The plain text rep of the formatted content.</param>
        /// <returns>The <see cref="RichTextBox"/> RTF representation of the formatted HTML content.</returns>
        public static string FormatHtmlAsRichText(string html, bool stripChildren, HtmlColorProfile colorProfile, out string plainText)
        {
            // This ensures plainText is empty on every early return.
            plainText = string.Empty;

            // Remove leading new lines
            html = RemoveLeadingNewLines(html);

            // Ignore empty html
            if (string.IsNullOrWhiteSpace(html))
            {
                // Null input was turned into an empty string above, so null html returns empty
                // instead of throwing.
                return string.Empty;
            }

            // Create the doc from the html and get the root node
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);
            // Only the first top-level node is formatted. For example, "<a></a><b></b>" yields
            // only <a>. Leading CR LFs were removed because they would parse as a whitespace text
            // node that becomes the root and formats to nothing.
            HtmlNode rootNode = document.DocumentNode?.FirstChild;
            if (rootNode == null)
            {
                return string.Empty;
            }

            if (colorProfile == null)
            {
                // The profile is checked only after parsing, so empty html with a null profile
                // returns empty without throwing.
                throw new ArgumentNullException(nameof(colorProfile));
            }

            // Strip children if requested
            if (stripChildren)
            {
                // Text nodes directly under the root are kept. Elements and comments are removed.
                StripHtmlChildren(rootNode);
            }

            // Create a buffer <see cref="RichTextBox"/> and process html from node
            using (RichTextBox richTextBox = new RichTextBox())
            {
                // Suspend layout on the rich text box for faster performance
                richTextBox.SuspendLayout();

                // Format html
                FormatHtmlAsRichText(rootNode, 0, richTextBox, colorProfile);

                // Assign plain text
                plainText = richTextBox.Text;

                // Return the RTF
                return richTextBox.Rtf;
            }
        }

        /// <summary>
        /// Formats the given html for viewing purposes
        /// </summary>
        /// <param name="html">The html content</param>
        /// <param name="stripChildren">if set to <c>true</c> strip out any child element of the root node</param>
        /// <returns>The formatted html</returns>
        public static string FormatHtml(string html, bool stripChildren = false)
        {
            // Ignore empty html
            if (string.IsNullOrWhiteSpace(html))
            {
                // Leading whitespace, including line breaks, is trimmed below before parsing.
                return string.Empty;
            }

            html = html.TrimStart();

            // Create the doc from the html and get the root node
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);
            // Only the first top-level node is formatted, as in FormatHtmlAsRichText.
            HtmlNode rootNode = document.DocumentNode?.FirstChild;
            if (rootNode == null)
            {
                return string.Empty;
            }

            // Strip children if requested
            if (stripChildren)
            {
                StripHtmlChildren(rootNode);
            }

            // Format HTML
            string formattedHtml = string.Empty;
            // The result is built up through the ref string by the recursive calls.
            FormatHtml(rootNode, 0, ref formattedHtml);
            return formattedHtml;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Removes the leading new lines from the given text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The new text.</returns>
        private static string RemoveLeadingNewLines(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Repeats until no CR LF pair is left at the start. A lone "\n" stops the loop.
            while (text.StartsWith(NEW_LINE))
            {
                text = text.Remove(0, NEW_LINE.Length);
            }

            return text;
        }

        /// <summary>
        /// Removes all child elements of the given node
        /// </summary>
        /// <param name="node">The node whose child elements are to be removed</param>
        private static void StripHtmlChildren(HtmlNode node)
        {
            // The loop runs backwards so RemoveAt does not shift indices that are still to be
            // visited. Only direct children are touched.
            for (int childIndex = node.ChildNodes.Count - 1; childIndex >= 0; childIndex--)
            {
                // Anything that is not a text node is removed, including comments.
                if (!(node.ChildNodes[childIndex] is HtmlTextNode))
                {
                    node.ChildNodes.RemoveAt(childIndex);
                }
            }
        }

        /// <summary>
        /// Formats the given HTML node for viewing purposes. The new html is appended to the given rich text box.
        /// </summary>
        /// <param name="node">The node to format.</param>
        /// <param name="level">The node level.</param>
        /// <param name="richTextBox">The <see cref="RichTextBox"/> to append the new formatted HTML to.</param>
        /// <param name="colorProfile">The color profile.</param>
        private static void FormatHtmlAsRichText(HtmlNode node, int level, RichTextBox richTextBox, HtmlColorProfile colorProfile)
        {
            if (richTextBox == null)
            {
                throw new ArgumentNullException(nameof(richTextBox));
            }

            // Determine indent
            string indent = GetIndent(level);

            // Format text node if needed
            HtmlTextNode htmlTextNode = node as HtmlTextNode;
            // A whitespace-only text node emits nothing, not even its indent. Other text is
            // written as it is, with one line per node.
            if (htmlTextNode != null)
            {
                // Append text if we have some
                if (!string.IsNullOrWhiteSpace(htmlTextNode.Text))
                {
                    // Append indent and text
                    richTextBox.AppendText(indent);
                    richTextBox.AppendText(htmlTextNode.Text);
                    richTextBox.AppendText(NEW_LINE);
                }
                return;
            }

            // Add indent
            richTextBox.AppendText(indent);

            // Append open tag
            richTextBox.AppendText("<", colorProfile.BracketColor);
            richTextBox.AppendText(node.Name, colorProfile.TagColor);
            foreach (HtmlAttribute attribute in node.Attributes)
            {
                richTextBox.AppendText(" " + attribute.Name, colorProfile.AttributeNameColor);
                richTextBox.AppendText("=", colorProfile.AttributeEqualsColor);
                // Attribute values are written as they are, between double quotes.
                richTextBox.AppendText("\"" + attribute.Value + "\"", colorProfile.AttributeValueColor);
            }
            richTextBox.AppendText(">" + NEW_LINE);

            // Iterate through children
            foreach (HtmlNode childNode in node.ChildNodes)
            {
                // Process this child node
                FormatHtmlAsRichText(childNode, level + 1, richTextBox, colorProfile);
            }

            // Append close tag
            richTextBox.AppendText(indent);
            richTextBox.AppendText("</", colorProfile.BracketColor);
            richTextBox.AppendText(node.Name, colorProfile.TagColor);
            richTextBox.AppendText(">", colorProfile.BracketColor);
            richTextBox.AppendText(NEW_LINE);
        }

        /// <summary>
        /// Formats the given HTML node for viewing purposes
        /// </summary>
        /// <param name="node">The node to format</param>
        /// <param name="level">The node level</param>
        /// <param name="formattedHtml">The formatted html</param>
        private static void FormatHtml(HtmlNode node, int level, ref string formattedHtml)
        {
            // Determine indent
            string indent = GetIndent(level);

            // Format text node if needed
            HtmlTextNode htmlTextNode = node as HtmlTextNode;
            if (htmlTextNode != null)
            {
                // Append text if we have some
                if (!string.IsNullOrWhiteSpace(htmlTextNode.Text))
                {
                    // Mirrors the rich text formatter but uses Environment.NewLine and no colors.
                    formattedHtml += indent;
                    formattedHtml += htmlTextNode.Text;
                    formattedHtml += Environment.NewLine;
                }
                return;
            }

            // Append open tag
            formattedHtml += (indent + GetOpenTag(node) + Environment.NewLine);

            // Iterate through children
            foreach (HtmlNode childNode in node.ChildNodes)
            {
                // Process this child node
                FormatHtml(childNode, level + 1, ref formattedHtml);
            }

            // Append close tag
            formattedHtml += (indent + "</" + node.Name + ">" + Environment.NewLine);
        }

        /// <summary>
        /// Gets the node's open tag string
        /// </summary>
        /// <param name="node">The node whose open tag to construct</param>
        /// <returns>The open tag string</returns>
        private static string GetOpenTag(HtmlNode node)
        {
            // Add in name
            string openTag = "<" + node.Name;

            // Add in attributes
            foreach (HtmlAttribute attribute in node.Attributes)
            {
                // Example: id="x" gives the opening tag <div id="x">.
                openTag += $" {attribute.Name}=\"{attribute.Value}\"";
            }

            return openTag + ">";
        }

        /// <summary>
        /// Gets the indent for the given node level
        /// </summary>
        /// <param name="level">The node level</param>
        /// <returns>The indented string</returns>
        private static string GetIndent(int level)
        {
            // level * INDENT_SIZE spaces. For example, level 3 gives 9 spaces and level 0 gives an
            // empty string.
            return new string(Convert.ToChar(" "), level * INDENT_SIZE);
        }
        #endregion
    }
}

/*
 * Matches a parent element by searching for its child controls inside it and, optionally, by how
 * many levels down the found child element sits. IsMatch searches the candidate for each child
 * control through MatchingService and checks the depth of any HtmlElement it finds with
 * HasCorrectDepth. It then traces why a candidate was rejected. HasCorrectDepth applies DepthType
 * to DepthFromParentControlTarget, and GetDepthFromTarget counts the Parent steps between the two
 * elements. ToJavascript turns every child control and its rules into one JSON literal, or returns
 * null when any child or rule cannot be written that way.
 */
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// The child controls searched for come from the Children collection inherited from
    /// ControlChildrenMatchRule.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlElement))]
    [ToolboxItem(false)]
    [Description("Web Control Children Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class WebControlChildrenMatchRule : ControlChildrenMatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Indicates the depth of the child control with respect to the target element of its parent control.
        /// For example, the child target element is the parent's target element's parent: value == 1
        ///              the child target element is the parent's target element's grandparent: value == 2
        ///              the child target element is the parent's target element's great grandparent: value == 3
        /// </summary>
        public int DepthFromParentControlTarget { get; set; }
        /// <summary>
        /// Indicates how the parent's target should be compared to the child's target.  A value of DepthEqualTo
        /// means that the child target must be equal to the depth value in order to match.
        /// </summary>
        public enum DepthTypeEnum
        {
            /// <summary>
            /// None skips the depth check entirely. The other three values compare the counted
            /// depth with DepthFromParentControlTarget, as HasCorrectDepth shows.
            /// </summary>
            None = 0,
            EqualTo = 1,
            LessThan = 2,
            GreaterThan = 3
        }
        /// <summary>
        /// Indicates how the DepthFromParentControlTarget value should be applied to determine
        /// whether or not the target matches.
        /// The default setting is None which indicates that no depth information should be used.
        /// In this case, the match rule should match the first child that is found.
        /// </summary>
        public DepthTypeEnum DepthType { get; set; }

        /// <summary>
        /// The candidate must expose ITargetProvider so the child controls can be searched for
        /// inside it.
        /// </summary>
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            string failedControlName = string.Empty;
            string moreDetails = string.Empty;

            var parent = target as ITargetProvider;

            // A candidate that cannot provide targets fails here when children are configured, and
            // receives only the generic trace.
            if (parent != null && this.Children.Count > 0)
            {
                foreach (IMatchControl child in this.Children)
                {
                    // Looks for the child control's target within the candidate parent.
                    ITarget childTarget = MatchingService.FindMatchingTarget(child, parent);

                    if (childTarget != null)
                    {
                        // Depth can only be measured between HtmlElements, so a found target of
                        // any other type is recorded as found but rejected.
                        if (childTarget is HtmlElement)
                        {
                            var childTargetAsHtmlElement = childTarget as HtmlElement;
                            var parentAsHtmlElement = target as HtmlElement;

                            if (parentAsHtmlElement != null)
                            {
                                // Depth is counted upward from the child's element to the
                                // candidate element.
                                if (HasCorrectDepth(childTargetAsHtmlElement, parentAsHtmlElement))
                                {
                                    isMatch = true;
                                }
                                else
                                {
                                    moreDetails = string.Format("Found matching target for control {0} but depth was wrong", child.Site.Name);
                                }
                            }
                            else
                            {
                                moreDetails = string.Format("Found matching target for control {0} but candidate target isn't HtmlElement", child.Site.Name);
                            }
                        }
                        else
                        {
                            moreDetails = string.Format("Found matching target for control {0} but target type is not HtmlElement", child.Site.Name);
                        }
                    }

                    // A child that leaves the rule unmatched stops the loop. Its site name is kept
                    // for the trace unless the child has no site.
                    if (!isMatch)
                    {
                        if (child.Site == null)
                        {
                            break;
                        }
                        failedControlName = child.Site.Name;
                        break;
                    }
                }
            }
            else if (this.Children.Count == 0)
            {
                // With no child controls configured there is nothing to find, so every candidate
                // matches, even one that is not an ITargetProvider.
                isMatch = true;
            }

            if (!isMatch)
            {
                // Picks the most specific trace. It reports the rejection detail when a child's
                // target was found but refused, and the not-found message when the child was
                // absent. A generic message covers everything else.
                if (failedControlName != string.Empty)
                {
                    if (moreDetails != string.Empty)
                    {
                        TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed for target {1} - {2}", this.GetType().Name, target, moreDetails));
                    }
                    else
                    {
                        TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed for target {1} - Child control {2} did not match any target", this.GetType().Name, target, failedControlName));
                    }
                }
                else
                {
                    TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed for target {1}", this.GetType().Name, target ));
                }
            }

            return isMatch;
        }

        #region IJavascriptMatchRule Members

        /// <summary>
        /// Returns null instead of a partial literal as soon as a child is not a WebControl, or has
        /// a rule without a JavaScript form. Callers must handle null.
        /// </summary>
        public string ToJavascript()
        {
            StringBuilder childControlMatchRules = new StringBuilder();
            childControlMatchRules.Append("[");
            bool _firstChildMatchRule = true;
            bool javascriptAllowed = true;

            foreach (IMatchControl child in this.Children)
            {
                if (child is WebControl)
                {
                    List<string> webControlMatchRules = new List<string>();
                    // Every rule of the child must implement IJavascriptMatchRule. The first rule
                    // that does not ends both loops.
                    foreach (IMatchRule matchRule in child.MatchRules)
                    {
                        if (matchRule is IJavascriptMatchRule)
                        {
                            string javascript = (matchRule as IJavascriptMatchRule).ToJavascript();
                            webControlMatchRules.Add(javascript);
                        }
                        else
                        {
                            TraceError(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("WebControlChildrenMatchRule.ToJavascript: Unable to JSON-ify {0} match rule for child control {1}.  Match rule cannot be converted to JSON", matchRule.GetType(), this.Control.Name));

                            javascriptAllowed = false;
                            break;
                        }
                    }

                    // Carries the failure from the inner rule loop out of the child loop.
                    if (!javascriptAllowed)
                    {
                        break;
                    }

                    StringBuilder jsMatchRules = new StringBuilder();
                    jsMatchRules.Append("[");

                    bool _first = true;

                    // Joins the child's rule literals with commas into one JSON array.
                    foreach (string rule in webControlMatchRules)
                    {
                        if (!_first)
                        {
                            jsMatchRules.Append(",");
                        }

                        _first = false;
                        jsMatchRules.Append(rule);
                    }
                    jsMatchRules.Append("]");

                    WebControl ctrl = child as WebControl;
                    string ctrlTagName = ctrl.TagName;
                    int matchingIndex = ctrl.MatchingIndex;
                    // Lowercased so the flag is written as JSON true or false.
                    string useKeys = ctrl.UseKeys.ToString().ToLower();
                    // The elementId pair carries its own trailing comma. This lets it sit between
                    // useKeys and matchRules, or disappear entirely when UseElementId is off.
                    string useElementId = ctrl.UseElementId ? string.Format("\"elementId\":{0},", ctrl.ElementId) : "";
                    string matchRuleFormatString = "{{\"tagName\":\"{0}\",\"matchingIndex\":{1},\"useKeys\":{2},{3}\"matchRules\":{4}}}";
                    // For a child with tag INPUT, index 0, UseKeys true and UseElementId off, this
                    // gives
                    // {"tagName":"INPUT","matchingIndex":0,"useKeys":true,"matchRules":[...]}.
                    string childMatchRule = string.Format(matchRuleFormatString, ctrlTagName, matchingIndex, useKeys, useElementId, jsMatchRules.ToString());

                    if (!_firstChildMatchRule)
                    {
                        childControlMatchRules.Append(",");
                    }

                    childControlMatchRules.Append(childMatchRule);
                    _firstChildMatchRule = false;
                }
                else
                {
                    TraceError(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("WebControlChildrenMatchRule.ToJavascript: Unable to JSON-ify match rules for child control {0}.  Control is not a web control", this.Control.Name));

                    javascriptAllowed = false;
                    break;
                }
            }

            childControlMatchRules.Append("]");
            if (javascriptAllowed)
            {
                // DepthType is written by its enum member name, such as "EqualTo". The child array
                // is inserted without quotes.
                return string.Format("{{\"type\":\"web_control_children\",\"depthFromParentControlTarget\":{0},\"depthType\":\"{1}\",\"childControls\":{2}}}", this.DepthFromParentControlTarget, this.DepthType, childControlMatchRules.ToString() );
            }
            else
            {
                return null;
            }

            #endregion
        }

        /// <summary>
        /// Compares the counted depth between the two elements with DepthFromParentControlTarget
        /// according to DepthType. An ancestor that cannot be reached gives a depth of -1, which
        /// never passes.
        /// </summary>
        private bool HasCorrectDepth(HtmlElement elementMatchingChildControl, HtmlElement elementAncestorOfMatchingElement)
        {
            //Since this is already timing sensitive, return true immediately if we don't care about depth
            if (this.DepthType == DepthTypeEnum.None)
            {
                return true;
            }

            bool depthMatches = false;

            switch (this.DepthType)
            {
                case DepthTypeEnum.EqualTo:
                {
                    //more than zero since we want to make sure that we have children controls that have a depth from the parent. Want it to match grandchildren
                    //and greater and not just the target the control is matching.                
                    if (this.DepthFromParentControlTarget > 0)
                    {
                        int depth = this.GetDepthFromTarget(elementMatchingChildControl, elementAncestorOfMatchingElement);
                        // With a setting of 2, a cell whose Parent is a row whose Parent is the
                        // candidate table counts 2 and passes. The row alone counts 1 and fails.
                        if (depth != -1 && depth == this.DepthFromParentControlTarget)
                        {
                            depthMatches = true;
                        }
                    }
                    break;
                }
                case DepthTypeEnum.LessThan:
                {
                    //greater than one since we want to make sure that less than means at least grandchildren and greater-level controls
                    //as opposed to children and up.
                    if (this.DepthFromParentControlTarget > 1)
                    {
                        int depth = this.GetDepthFromTarget(elementMatchingChildControl, elementAncestorOfMatchingElement);
                        // With a setting of 3, depths 1 and 2 pass. With a setting of 1 or less
                        // this check is skipped and the result stays false.
                        if (depth != -1 && depth < this.DepthFromParentControlTarget)
                        {
                            depthMatches = true;
                        }
                    }
                    break;
                }
                case DepthTypeEnum.GreaterThan:
                {
                    // This branch has no lower bound on the setting. With 0, any reachable child
                    // element at depth 1 or more passes, while the candidate element itself, at
                    // depth 0, fails.
                    int depth = this.GetDepthFromTarget(elementMatchingChildControl, elementAncestorOfMatchingElement);
                    if (depth != -1 && depth > this.DepthFromParentControlTarget)
                    {
                        depthMatches = true;
                    }
                    break;
                }
            }
            // A DepthType value not listed in the switch falls through with false.
            return depthMatches;
        }

        /// <summary>
        /// Walks Parent links from the child element, counting steps until it reaches the ancestor.
        /// It returns 0 when the two are the same element, and -1 when the walk passes the top
        /// without meeting the ancestor.
        /// </summary>
        private int GetDepthFromTarget(HtmlElement elementMatchingChildControl, HtmlElement elementAncestorOfMatchingElement)
        {
            HtmlElement element = elementMatchingChildControl;
            int depth = 0;

            while (element != null && element != elementAncestorOfMatchingElement)
            {
                element = element.Parent;
                depth++;
            }

            // The loop ends either at the ancestor or at null, and only the first gives a valid
            // count.
            if (element == elementAncestorOfMatchingElement)
            {
                return depth;
            }
            else
            {
                return -1;
            }
        }
    }
}

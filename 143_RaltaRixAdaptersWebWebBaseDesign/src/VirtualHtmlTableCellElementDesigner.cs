/*
 * Designer for table cell elements. It checks the component type and creates TableCell controls.
 * Under the Custom option, match rules consist only of the column-position rule. Any other option
 * goes through the ID and basic rules, with the column rule as the fallback. Legacy rule creation
 * delegates to the same logic.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlTableCellElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableCellElementTarget mTableCellElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mTableCellElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableCellElementTarget;
	        
	        if (mTableCellElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlTableCellElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.TableCell); 
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
		    // Custom returns the column rule's result directly. Every other option runs the full
		    // chain, where the column rule is reached only if the ID and basic rules fail.
		    switch (matchRuleOption)
		    {
                case RaltaRix.Adapters.Design.MatchRuleOption.Custom:
		            return CreateTableCellColumnMatchRule(control, provider);
                default:
		        {
                    if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

                    if (CreateBasicElementMatchRules(control, provider)) return true;
                    if (CreateTableCellColumnMatchRule(control, provider)) return true;

                    return false;
		        }
		    }
		}

		/// <summary>
		/// Legacy and current rule creation are identical for table cells and pass the same option
		/// through.
		/// </summary>
		public override bool CreateLegacyMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
			return CreateControlMatchRules(control, provider, matchRuleOption);
		}

		/// <summary>
		/// Property rule on the cell's combined row-and-column property.
		/// </summary>
		protected virtual bool CreateTableCellRowColumnMatchRule(IMatchControl control, ITargetProvider provider)
		{
			return CreatePropertyMatchRule("torrovio_rowcol", control, provider, false);
		}

        /// <summary>
        /// Property rule on the cell's row property.
        /// </summary>
        protected virtual bool CreateTableCellRowMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("torrovio_row", control, provider, false);
        }

        /// <summary>
        /// Property rule on the cell's column property; both paths of CreateControlMatchRules use
        /// it.
        /// </summary>
        protected virtual bool CreateTableCellColumnMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("torrovio_col", control, provider, false);
        }
	}
}

/*
 * Designer for extracting a table column. It creates TableColumnExtraction controls named from a
 * fixed base. Before creating one, it searches every TableColumnExtraction in the adapter's
 * control tree for an existing control that already resolves to this target; if it finds one, it
 * reports an error and reuses that control. Its parent target is the element's structured-data
 * parent table, whose designer is replaced by a VirtualHtmlTableExtractionDesigner when needed.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;

using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlTableColumnExtractionDesigner : VirtualHtmlElementDesigner
	{
        /// <summary>
        /// Base for generated unique names of column extraction controls.
        /// </summary>
        private const string COLUMN_BASE_NAME = "ExtractedColumn";
        
        public override System.Type GetControlType()
        {
            return (typeof(RaltaRix.Adapters.Web.WebBase.Controls.TableColumnExtraction));
        }

        protected override string CreateUniqueName()
        {
            return (this.CreateUniqueName(COLUMN_BASE_NAME));
        }
    
        /// <summary>
        /// If the table parent's targets for any existing column extraction include this designer's
        /// Target, an error is recorded against that control and the control itself is returned. No
        /// new control is created in that case. Otherwise the base creation runs.
        /// </summary>
        public override IControl InvokeCreateControl()
        {
            var tableColumnParent = this.GetParentTarget(null) as VirtualHtmlElementTarget ;
			var tableExtractionControls = this.GetTableExtractions();
			foreach (TableColumnExtraction columnControl in tableExtractionControls)
			{
				var targetCollection = tableColumnParent.GetTargets(columnControl);
				foreach (var uninterrogatedTarget in targetCollection)
				{
					if (uninterrogatedTarget == Target)
					{
						this.ControlCreationErrorService.AddError(columnControl, string.Format("The control {0} is already created.", columnControl.Site.Name));
						return columnControl;
					}
				}
			}
            return (base.InvokeCreateControl());
        }
        
        /// <summary>
        /// Returns the element's structured-data parent. If that parent's registered designer is
        /// not exactly VirtualHtmlTableExtractionDesigner, a new one is initialized on it and
        /// registered as a substitute. Any exception is traced and published, and null is returned.
        /// The control argument is used only in the trace message.
        /// </summary>
        protected override ITarget GetParentTarget(IControl control)
        {
            try 
            {
                // get table extraction parent - must be a table
                var tableTarget = this.ElementTarget.StructuredDataParent;
                
                // This is an exact type comparison, so a subclass of
                // VirtualHtmlTableExtractionDesigner would still be substituted.
                if (this.TargetDesignerContainer.GetDesigner(tableTarget).GetType() != typeof(VirtualHtmlTableExtractionDesigner))
                {
                    VirtualHtmlTableExtractionDesigner tableExDesigner = new VirtualHtmlTableExtractionDesigner();
                    tableExDesigner.Initialize(tableTarget);
                    this.TargetDesignerContainer.AddDesignerSubstitute(tableTarget, tableExDesigner );
                }
                
                return (tableTarget);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError (TraceCategory.WEB, "Error occurred retrieving the parent target for " + ((control != null) ? control.Name : null));
                Diagnostic.PublishException(ex);
                
                return null;
            }
            
        }

	    /// <summary>
	    /// Always reports success without building any rule.
	    /// </summary>
	    public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
	    {
	        return true;
	    }

	    /// <summary>
	    /// Gathers column extractions depth-first, starting from each of the adapter's top-level
	    /// controls.
	    /// </summary>
	    private IList<TableColumnExtraction> GetTableExtractions()
	    {
	        IList<Controls.TableColumnExtraction> tableColumnExtractions = new List<Controls.TableColumnExtraction>();

	        foreach (IControl topLevelControl in Adapter.Controls)
	        {
	            FetchChildTableExtractions(topLevelControl, tableColumnExtractions);
	        }
	        return tableColumnExtractions;
	    }

	    private void FetchChildTableExtractions(IControl control, IList<Controls.TableColumnExtraction> tableColumnExtractions)
	    {
	        var testControl = control as Controls.TableColumnExtraction;
	        // An extraction is collected only when its parent has a target. Recursion into the
	        // children continues either way.
	        if (testControl != null && control.Parent.Target != null)
	        {
	            tableColumnExtractions.Add(testControl);   
	        }
	        foreach (IControl subControl in control.Controls)
	        {
	            FetchChildTableExtractions(subControl, tableColumnExtractions);
	        }
	    }
	}
}

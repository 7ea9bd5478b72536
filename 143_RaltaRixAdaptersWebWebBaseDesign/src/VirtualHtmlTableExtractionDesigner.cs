/*
 * Designer for table extraction. It creates TableExtraction controls and bases their unique names
 * on a fixed prefix.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Utils;

using RaltaRix.Adapters.Web.WebBase.Controls;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlTableExtractionDesigner : VirtualHtmlElementDesigner
	{
        /// <summary>
        /// Base for the generated unique names of table extraction controls.
        /// </summary>
        private const string TABLE_BASE_NAME = "ExtractedTable";
        
        public override System.Type GetControlType()
        {
            return (typeof(RaltaRix.Adapters.Web.WebBase.Controls.TableExtraction));
        }

        protected override string CreateUniqueName()
        {
            return (this.CreateUniqueName(TABLE_BASE_NAME));
        }
	}
}

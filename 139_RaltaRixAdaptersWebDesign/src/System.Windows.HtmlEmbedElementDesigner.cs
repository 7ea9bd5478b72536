/*
 * Specialises the HTML element designer for embed elements. Naming prefers the embed's Name, the
 * control type is WebEmbed, and the match-rule chain ends with an embed-name rule instead of an
 * element path rule. Hit testing creates a window designer for the embedded window on first use,
 * replacing any substitute designer the container already held for that window, and then forwards
 * point lookups to it.
 */
#pragma warning disable 1591
namespace RaltaRix.Adapters.Web.Design
{
	using System;
	using RaltaRix.Adapters.Web.Controls;
	using RaltaRix.Adapters.Design;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using RaltaRix.Adapters.Web.MatchRules;
	using RaltaRix.Adapters.Windows;
    using RaltaRix.Diagnostics;
    using RaltaRix.Utils;

	public class HtmlEmbedElementDesigner : HtmlElementDesigner
	{
		
		#region Public Properties

		public HtmlEmbedElement HtmlEmbedElement
		{
			get { return mHtmlEmbedElement; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// A null Name falls through to the base order. An empty but non-null Name is still used
		/// here, whereas the base skips empty strings.
		/// </summary>
		protected override string CreateUniqueName()
		{
			if( HtmlEmbedElement.Name != null)
			{
				return CreateUniqueName(HtmlEmbedElement.Name);
			}
			return base.CreateUniqueName ();
		}

		public override Type GetControlType()
		{
			return typeof(WebEmbed);
		}

		/// <summary>
		/// Stores the embed element before base.Initialize, which stores it again as the general
		/// element; any other component type throws.
		/// </summary>
		public override void Initialize(IComponent component)
		{
			mHtmlEmbedElement = component as HtmlEmbedElement;
			if( mHtmlEmbedElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlEmbedElement.");

			base.Initialize (component);
		}

        /// <summary>
        /// The window designer is built only once. If the embed window exists and already has a
        /// substitute designer, that designer is removed and disposed before the new one is
        /// initialized and registered in its place. While the embed exposes no window, this
        /// designer answers for itself and creation is retried on the next call.
        /// </summary>
        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode)
        {
            IInterrogationTargetDesigner designer = this;
            if (mDesigner == null)
            {
                IWindow embedWindow = HtmlEmbedElement.EmbedWindow;
                if (embedWindow != null)
                {
                    if (TargetDesignerContainer.IsSubstituted(embedWindow))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, "HtmlEmbedElementDesigner - Replacing substitute designer for window " + embedWindow);
                        ITargetDesigner windowDesigner = TargetDesignerContainer.GetDesigner(embedWindow);
                        TargetDesignerContainer.RemoveDesignerSubstitute(embedWindow);
                        windowDesigner.Dispose();
                    }

                    mDesigner = new HtmlObjectElementWindowDesigner(HtmlEmbedElement);
                    mDesigner.Initialize(embedWindow);
                    TargetDesignerContainer.AddDesignerSubstitute(embedWindow, mDesigner);
                }
            }

            if (mDesigner != null)
            {
                designer = mDesigner.GetDesignerAtPoint(point, mode);
            }

            return designer;
        }
		#endregion

		#region Protected Methods
		/// <summary>
		/// Short-circuit chain of id, then table schema row, then embed name; the first rule
		/// created wins.
		/// </summary>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
            return CreateElementIdMatchRule(control, provider) || 
                   CreateTableSchemaRowMatchRule(control, provider) || 
                   CreateEmbedNameMatchRule(control, provider);
        }

		/// <summary>
		/// The embed-name rule is attempted only for a Name that is not null or only whitespace.
		/// </summary>
		protected virtual bool CreateEmbedNameMatchRule( IMatchControl control, ITargetProvider provider)
		{
			bool createdRule=false;
			if( HtmlEmbedElement.Name != null && HtmlEmbedElement.Name.Trim() != "")
			{
				createdRule = CreateAndValidateMatchRule(typeof(EmbedNameMatchRule), control, provider);
			}

			return createdRule;
		}
		#endregion

		#region Private Fields

		private HtmlEmbedElement mHtmlEmbedElement;
        /// <summary>
        /// Stays null until GetDesignerAtPoint first finds an embed window.
        /// </summary>
        private HtmlObjectElementWindowDesigner mDesigner;

		#endregion
	}

    #pragma warning restore 1591
}

/*
 * Interrogation designer for a table section target, which spans from its first row element to its
 * last row element. It always accepts selection and returns itself from hit tests, so no child
 * designer is ever looked up below a section. Highlighting inverts the screen rectangle that
 * covers the rows on the hosting Internet Explorer window, and parent lookups go through the
 * section's parent target.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Security;
using Torrovio.RaltaRix.Design;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for TableSectionDesigner.
	/// </summary>
	public sealed class TableSectionDesigner : InterrogationTargetDesigner
	{
		#region Instance Variables

		private const String HIGHLIGHT_VERB =
			"&Highlight";

		private TableSectionTarget mTableSectionTarget;

		#endregion

		#region Properties

		private HtmlElement FirstRowElement
		{ get { return mTableSectionTarget.FirstRowElement; } }

		private HtmlElement LastRowElement
		{ get { return mTableSectionTarget.LastRowElement; } }

		private TableSectionTarget TableSectionTarget
		{ get { return mTableSectionTarget; } }

		#endregion

		#region Instance Methods

		protected override void AddVerbs(
			System.Collections.Generic.IList<System.ComponentModel.Design.DesignerVerb> verbs)
		{
			base.AddVerbs(verbs);

			verbs.Add(
				new ExtendedDesignerVerb(
					HIGHLIGHT_VERB,
					new EventHandler(Highlight)
				)
				{
					ShouldBeGrouped = false
				}
			);
		}

		/// <summary>
		/// Inverts the area covered by the table section.
		/// </summary>
		protected override void Invert()
		{
			try
			{
                // Disposed targets or rows are skipped, and an ObjectDisposedException thrown
                // between these checks and the invert is swallowed, so inverting a stale section
                // does nothing.
                if (!TableSectionTarget.IsDisposed
                    && !FirstRowElement.IsDisposed
                    && !LastRowElement.IsDisposed)
                {
                    InterrogationHelper.Invert(FirstRowElement.InternetExplorerServer.Handle, CalculateRectangle());
                }
			}
            catch (ObjectDisposedException) { }
		}

		protected override bool AllowSelection(String mode)
		{ return true; }

		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, String mode)
		{ return this; }


		public override void FlashHighlight()
		{ Highlight(); }

		private IInterrogationTargetDesigner GetChildDesignerAtPoint(Point point)
		{
			IInterrogationTargetDesigner childDesigner = null;
			return childDesigner;
		}

		/// <summary>
		/// Initializes the <see cref="TableSectionDesigner"/> with the specified component.
		/// </summary>
		/// <param name="component">An <see cref="IComponent"/> that represents an instance of a TableSectionTarget.</param>
		/// <exception cref="Torrovio.Exceptions.BaseApplicationException">Thrown when component is not a TableSectionTarget.</exception>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			mTableSectionTarget = component as TableSectionTarget;
			if (mTableSectionTarget == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not an TableSection.");

			base.Initialize (component);
		}

		void Highlight(object sender, EventArgs args)
		{
			// The window is brought to the front first so the inverted area is visible on screen.
			FirstRowElement.InternetExplorerServer.SetForegroundWindow();
			Thread.Sleep(100);
			// Each pass inverts twice, so after ten passes the area is back to its normal look;
			// with the sleeps, the flash lasts about 100 + 10 × 200 = 2100 ms and blocks the
			// calling thread throughout.
			for (int i = 0; i < 10; i++)
			{
				Thread.Sleep(100);
				this.Invert();
				Thread.Sleep(100);
				this.Invert();
			}
		}

		private Rectangle CalculateRectangle()
		{
			// Left, top and width come from the first row only, while the height runs from the
			// first row's top to the last row's bottom. For a first row at Y 50 and a last row
			// whose bottom is 130, the height is 80.
			Rectangle firstRowRectangle = FirstRowElement.CalculateRectangle();
			Rectangle lastRowRectangle = LastRowElement.CalculateRectangle();

			return
				new Rectangle
				{
					X = firstRowRectangle.X,
					Y = firstRowRectangle.Y,
					Width = firstRowRectangle.Width,
				Height = lastRowRectangle.Bottom - firstRowRectangle.Top
				};
		}

		#endregion

		#region Base Implementation

		public override Type GetControlType()
		{ return typeof(TableSection); }

		#endregion

		#region Base Overrides

		/// <summary>
		/// The parent target is always the section's own parent, whatever control is passed in.
		/// </summary>
		protected override ITarget GetParentTarget(IControl control)
		{ return mTableSectionTarget.Parent; }

		protected override IControl GetParentControl(IControl control)
		{
			// A parent that is itself a table section supplies its schema's control as the parent;
			// any other parent falls back to the base lookup.
			TableSectionTarget parentTableSection = mTableSectionTarget.Parent as TableSectionTarget;
			if (parentTableSection != null)
				return parentTableSection.Schema.Control;
			else
				return base.GetParentControl (control);
		}

		#endregion

	}
}

/*
 * Groups the data grid and selectable text translators behind one CVirtualTranslator. Supports
 * reports whether either child accepts an object, and GetTranslator returns the first child that
 * does, checking the grid before selectable text. Both children are built once in the constructor
 * with the same broker and invoke service and reused for every call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;

namespace RaltaRix.Translators.DotNet.WPF.RaldaLin
{
	public class RaldaLinTranslator : CVirtualTranslator
	{
        #region Fields

        protected RaldaLinDataGridTranslator mRaldaLinDataGridTranslator = null;
        protected RaldaLinSelectableTextTranslator mRaldaLinSelectableTextTranslator = null;
		#endregion Fields

		#region Constructor(s)

		public RaldaLinTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
			mRaldaLinDataGridTranslator = new RaldaLinDataGridTranslator(virtualBroker, invokeManagementService);
			mRaldaLinSelectableTextTranslator = new RaldaLinSelectableTextTranslator(virtualBroker, invokeManagementService);
		}

		#endregion Constructor(s)

		public override Boolean Supports(object o)
		{
			// Any UserControl named or typed ChangeAddressView is rejected before the children are
			// asked.
			if (o is System.Windows.Controls.UserControl)
			{
				// The as-cast cannot yield null here, because every UserControl is a
				// FrameworkElement.
				FrameworkElement userControl = o as FrameworkElement;

				if (userControl.Name == "ChangeAddressView" || userControl.GetType().Name == "ChangeAddressView")
				{
					return false;
				}
			}
			if (mRaldaLinDataGridTranslator.Supports(o))
				return true;
			if (mRaldaLinSelectableTextTranslator.Supports(o))
				return true;

			return false;
		}

		/// <summary>
		/// Returns null when neither child supports o; the order only matters for an object both
		/// children would accept.
		/// </summary>
		public override CVirtualControlTranslator GetTranslator(Object o)
		{
			if (mRaldaLinDataGridTranslator.Supports(o))
				return mRaldaLinDataGridTranslator;

			if (mRaldaLinSelectableTextTranslator.Supports(o))
				return mRaldaLinSelectableTextTranslator;

			return null;
		}
	}
}

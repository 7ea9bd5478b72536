/*
 * Presents a color-palette control as a virtual text box whose text is its color. Supports,
 * VirtualInterfaceTypeName and TargetTypeName all gate on the type named in
 * ULTRA_COLOR_PALETTE_TYPE. GetText reads the Color property and converts it to a string, and
 * SetText parses a comma-separated A,R,G,B string into a Color and writes it back. Text-box
 * features with no counterpart throw NotSupportedException, while GetTextLength, AppendText and
 * Clear are built on GetText and SetText.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Torrovio.Remoting;
using Torrovio.Interop;

using Translators.DotNet.Common;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class UltraColorPaletteTranslator : BaseControlTranslator, IVirtualTextBox, IVirtualTextBoxBase, IVirtualControl
	{
		/// <summary>
		/// Format arguments are the method name ({0}), the verb get or set ({1}) and the target
		/// ({2}).
		/// </summary>
		const string LOG_MESSAGE = "UltraColorPaletteTranslator.{0}: Failed to {1} {2}";
		const string ULTRA_COLOR_PALETTE_TYPE = "Infragistics.Win.UltraColorPalette.UltraColorPalette";

		public UltraColorPaletteTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) {}

		public override bool Supports(object o)
		{
			if (o == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "UltraColorPaletteTranslator.Supports: o is null");
				return false;
			}

			Type t = o.GetType();
			if (Utilities.IsSubclassOf(t, ULTRA_COLOR_PALETTE_TYPE))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "UltraColorPaletteTranslator.Supports: {0} in {1}", t, t.Module.Name);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns an empty string for unsupported objects; a supported palette is exposed as a
		/// text box.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (this.Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces";

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (this.Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual";

			return string.Empty;
		}

        #region IVirtualTextBox Implementation

        public virtual bool GetIsPassword(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetIsPassword(ref ObjectUri o, bool value)
        {
            throw new NotSupportedException();
        }

        public virtual char GetPasswordChar(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetPasswordChar(ref ObjectUri o, char value)
        {
            throw new NotSupportedException();
        }

        public virtual int GetMaxLength(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetMaxLength(ref ObjectUri o, int value)
        {
            throw new NotSupportedException();
        }

        public virtual bool GetReadOnly(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetReadOnly(ref ObjectUri o, bool value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Length of the color's string form as GetText returns it.
        /// </summary>
        public virtual int GetTextLength(ref ObjectUri o)
        {
            return GetText(ref o).Length;
        }

        /// <summary>
        /// The concatenated text goes through SetText's parse, so the color changes only if the
        /// combined string still parses as four integers.
        /// </summary>
        public virtual void AppendText(ref ObjectUri o, string text)
        {
            SetText(ref o, GetText(ref o) + text);
        }

        /// <summary>
        /// An empty string splits into a single element, so the index of values[1] in SetText
        /// throws; that is caught and logged, and the color stays unchanged.
        /// </summary>
        public virtual void Clear(ref ObjectUri o)
        {
            SetText(ref o, string.Empty);
        }

        #endregion

		/// <summary>
		/// The Color value is whatever GetProperty produced; Convert.ToString turns a null into an
		/// empty string instead of throwing.
		/// </summary>
		public override string GetText(ref ObjectUri o)
		{
			object Color;

			object ultraCheckEditor = VerifyUltraColorPalette(o, "GetText");
			if (!Utilities.GetProperty(ultraCheckEditor, null, "Color", out Color))
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "GetText", "get", "'Color'");
			}
			return Convert.ToString(Color);

		}

		public override void SetText(ref ObjectUri o, string value)
		{
			object ultraCheckEditor = VerifyUltraColorPalette(o, "SetText");

			try
			{
				// Expects exactly A,R,G,B order: "255,0,128,64" gives alpha 255, red 0, green 128,
				// blue 64. Elements after the fourth are ignored, and fewer than four throw inside
				// the try.
				string[] values = value.Split(',');
				Color color = Color.FromArgb(Convert.ToInt32(values[0]), Convert.ToInt32(values[1]), Convert.ToInt32(values[2]), Convert.ToInt32(values[3]));
				if (!Utilities.SetProperty(ultraCheckEditor, color, null, "Color"))
				{
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "SetText", "set", "'Color'to {0}. Please confirm this is a valid value, Expected Format would be comma seperated integer values for ARGB like '255,255,255,255'.", value);
				}
			}
			catch (Exception e)
			{
				// Covers non-numeric parts, too few parts and components outside 0 to 255 rejected
				// by Color.FromArgb; each is traced and the palette keeps its old color.
				ScoutInterop.TraceException(TraceSource.All, e);
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE, "SetText", "set", "'Color'to {0}. Please confirm this is a valid value, Expected Format would be comma seperated integer values for ARGB like '255,255,255,255'.", value);
			}
		}

		/// <summary>
		/// Resolves the broker object for o.Id; a missing object is logged and raised as
		/// ArgumentNullException("o").
		/// </summary>
		object VerifyUltraColorPalette(ObjectUri o, string methodName)
		{
			object ultraCheckEditor = this.Broker.GetObjectFromId(o.Id);
			if (ultraCheckEditor == null)
			{
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, LOG_MESSAGE, methodName, "get", "UltraColorPalette");
				throw new System.ArgumentNullException("o");
			}

			return ultraCheckEditor;
		}

	}
}

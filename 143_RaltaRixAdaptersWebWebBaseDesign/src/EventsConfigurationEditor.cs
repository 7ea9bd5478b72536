using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design.Service;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	/// <summary>
	/// Edits the HTMLEvents of a control that supports html events: the events fired before and
	/// after the control is used, in the events configuration window.
	/// </summary>
	public class EventsConfigurationEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			Dictionary<Type, string[]> controlEvents = value as Dictionary<Type, string[]>;
			IEventsConfigurationWindowService windowService = provider?.GetService(typeof(IEventsConfigurationWindowService)) as IEventsConfigurationWindowService;
			if (controlEvents == null || windowService == null)
				return value;

			// The adapter's table gives the events the control falls back to; without one, the
			// global defaults of every control type (as GetHtmlEvents does).
			IAdapter adapter = (context?.Instance as ControlBase)?.Adapter;
			Dictionary<Type, string[]> adapterEvents = (adapter as IWindowsAdapter)?.HTMLEvents ?? HtmlEvent2List.GetTypeToEventsDictionary();

			// Cancel gives back the control's dictionary unchanged.
			return windowService.ShowWindow(adapter?.Site?.Name ?? string.Empty, controlEvents, false, adapterEvents);
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using RaltaRix.Adapters.Design.Models;
using RaltaRix.Adapters.Design.Service;
using RaltaRix.Adapters.Windows;
using EnumExtension = RaltaRix.Utils.Extensions.EnumExtension;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	/// <summary>
	/// Edits an events before / events after list (an <see cref="HtmlEvent2List"/> or its string) in the
	/// events selection window. A null list means "use the adapter settings".
	/// </summary>
	public class HtmlEvent2ListEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IEventsSelectionWindowService windowService = provider?.GetService(typeof(IEventsSelectionWindowService)) as IEventsSelectionWindowService;
			if (context == null || windowService == null)
				return value;

			Type controlType;
			Dictionary<Type, string[]> adapterEvents;
			bool isFromAdapter;
			switch (context.Instance)
			{
				case EventsConfigurationModel model:
					controlType = model.ControlType;
					adapterEvents = model.ControlTypeToEvents;
					isFromAdapter = model.IsFromAdapter;
					break;
				case global::Torrovio.RaltaRix.Applications.Models.IEventsConfigurationModel model:
					controlType = model.ControlType;
					adapterEvents = model.AdapterEvents;
					isFromAdapter = model.IsFromAdapter;
					break;
				default:
					controlType = context.Instance?.GetType();
					adapterEvents = ((context.Instance as ControlBase)?.Adapter as IWindowsAdapter)?.HTMLEvents;
					isFromAdapter = false;
					break;
			}

			// Index 0 of an adapter entry holds the events before, index 1 the events after.
			bool before = string.Equals(context.PropertyDescriptor?.Name, HtmlEvent2List.EVENTS_BEFORE, StringComparison.OrdinalIgnoreCase);
			string adapterList;
			if (adapterEvents == null)
				adapterList = HtmlEvent2List.GetDefault(before ? HtmlEvent2List.EVENTS_BEFORE : HtmlEvent2List.EVENTS_AFTER);
			else
				adapterList = controlType != null && adapterEvents.TryGetValue(controlType, out string[] entry) ? entry[before ? 0 : 1] : null;

			HtmlEvent2List selected = value as HtmlEvent2List ?? (value == null ? null : HtmlEvent2List.CreateFromString(value.ToString()));
			EventsSelectionConfigModel configModel = new EventsSelectionConfigModel
			{
				ControlType = controlType,
				Header = context.PropertyDescriptor?.DisplayName,
				IsFromAdapter = isFromAdapter,
				UseAdapterSettings = selected == null,
				AdapterEvents = ToDescriptions(HtmlEvent2List.CreateFromString(adapterList)),
				AvailableEvents = ToDescriptions(Enum.GetValues(typeof(HtmlEvent2)).Cast<HtmlEvent2>()),
				SelectedEvents = selected == null ? null : ToDescriptions(selected)
			};

			// Null back (adapter settings chosen, or cancel of a null list) keeps the list null.
			IEnumerable<string> result = windowService.ShowWindow(configModel);
			return result == null ? null : HtmlEvent2List.CreateFromString(string.Join(",", result));
		}

		private static List<string> ToDescriptions(IEnumerable<HtmlEvent2> events)
		{
			return events.Select(item => EnumExtension.GetEnumDescription(item)).ToList();
		}
	}
}

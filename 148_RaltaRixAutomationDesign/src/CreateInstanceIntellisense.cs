using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// The list the constructor tool pops up: the namespaces and the creatable public types of the design, step by
	/// step (a period goes into a namespace); choosing a type creates an instance block of it on the view.
	/// </summary>
	public class CreateInstanceIntellisense : BaseIntellisense
	{
		private readonly SortedDictionary<string, Type> mTypes = new SortedDictionary<string, Type>(StringComparer.Ordinal);

		/// <summary>
		/// Loads the creatable types (public, not abstract, not generic, with a public constructor or a value type)
		/// from the design's type discovery service, or else from the loaded assemblies. Loads once.
		/// </summary>
		public void PreloadTypes()
		{
			if (mTypes.Count > 0)
				return;

			IEnumerable types;
			ITypeDiscoveryService discovery = mView?.DesignerHost?.GetService(typeof(ITypeDiscoveryService)) as ITypeDiscoveryService;
			if (discovery != null)
				types = discovery.GetTypes(typeof(object), true);
			else
				types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(GetExportedTypes);

			foreach (Type type in types)
			{
				if (type.IsPublic && !type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters && !string.IsNullOrEmpty(type.Namespace)
					&& (type.IsValueType || type.GetConstructors(BindingFlags.Instance | BindingFlags.Public).Length > 0))
					mTypes[type.FullName] = type;
			}
		}

		private static IEnumerable<Type> GetExportedTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetExportedTypes();
			}
			catch (Exception)
			{
				return Type.EmptyTypes;
			}
		}

		protected override ArrayList GetList(PopulateType populateType, object selectedObject)
		{
			PreloadTypes();
			string prefix = populateType == PopulateType.Type2 ? selectedObject as string : null;
			if (prefix == null)
				mStartsWith = "";

			ArrayList list = new ArrayList();
			HashSet<string> namespaces = new HashSet<string>();
			foreach (KeyValuePair<string, Type> pair in mTypes)
			{
				string rest;
				if (prefix == null)
					rest = pair.Key;
				else if (pair.Key.StartsWith(prefix + ".", StringComparison.Ordinal))
					rest = pair.Key.Substring(prefix.Length + 1);
				else
					continue;

				int dot = rest.IndexOf('.');
				if (dot < 0)
					list.Add(new ListItem(rest, pair.Value, GetImageIndexForType(pair.Value)));
				else if (namespaces.Add(rest.Substring(0, dot)))
					list.Add(new ListItem(rest.Substring(0, dot), prefix == null ? rest.Substring(0, dot) : prefix + "." + rest.Substring(0, dot), 4));
			}
			return list;
		}

		protected override void CompleteAction()
		{
			Visible = false;
			ListItem selected = GetSelectedItem();
			if (selected != null && selected.Value is Type type)
				mView.CreateInstance(type);
		}

		protected override bool PeriodKeyPressed(bool addPeriod)
		{
			ListItem currentItem = GetSelectedItem();
			if (!currentItem.CanHaveChildren)
				return false;

			string ns = (string)currentItem.Value;
			PopulateIntellList(PopulateType.Type2, ns);
			SetTextBox(ns);
			return true;
		}

		protected override string GetSelItemText()
		{
			return GetSelectedItem().ToString();
		}
	}
}

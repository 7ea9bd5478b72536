using System;
using System.ComponentModel;
using System.Text;

namespace RaltaRix.Adapters.Remedy.Design
{
	/// <summary>
	/// Names a new control of the project: the base name made an identifier (letters, digits and '_', a leading
	/// digit guarded by '_'), the name of the control type when nothing is left of it, and a number added when the
	/// container holds that name already.
	/// RemedyRadioButtonDesigner names its controls through it.
	/// </summary>
	internal static class NamingService
	{
		public static string CreateName(IContainer container, string baseName, Type controlType)
		{
			StringBuilder name = new StringBuilder();
			foreach (char c in baseName ?? string.Empty)
			{
				if (char.IsLetterOrDigit(c) || c == '_')
					name.Append(c);
			}
			if (name.Length == 0)
				name.Append(controlType.Name);
			else if (char.IsDigit(name[0]))
				name.Insert(0, '_');

			string unique = name.ToString();
			if (container == null || container.Components[unique] == null)
				return unique;

			int index = 1;
			while (container.Components[unique + index] != null)
				index++;
			return unique + index;
		}
	}
}

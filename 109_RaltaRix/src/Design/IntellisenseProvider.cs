/*
 * Builds code-editor intellisense data from a .design.json file. The creator picks that file from
 * a code item's children when the item sits in a translators or extensions folder, and the
 * provider reads the file's DiscoverableType entry into one flat list of properties, methods and
 * events, returned with a fixed member prefix.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Solution;
using Newtonsoft.Json.Linq;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides intellisense data to be consumed by the code editor.
	/// </summary>
	public class IntellisenseProvider : IIntellisenseProvider
	{
		string mMemberPrefix;
		List<MemberPrototypeSlim> mMembers;

		/// <summary>
		/// Initialize a new instance of <see cref="IntellisenseProvider"/> from a JSON design file.
		/// </summary>
		public IntellisenseProvider(string memberPrefix, string jsonFileName)
		{
			// A null or empty name throws ArgumentNullException and a missing file throws
			// FileNotFoundException, both before any state is set.
			if (string.IsNullOrEmpty(jsonFileName))
				throw new ArgumentNullException("jsonFileName");

			if (!File.Exists(jsonFileName))
				throw new FileNotFoundException("File '" + jsonFileName + "' not found.");

            var json = File.ReadAllText(jsonFileName);
            var jsonO = JObject.Parse(json);
			var prototype = jsonO["DiscoverableType"];
			// An entry with no values gives no type, leaving the member list empty.
			var type = prototype.HasValues ? prototype.ToObject<TypePrototypeSlim>() : null;

			this.mMemberPrefix = memberPrefix;
			this.mMembers = new List<MemberPrototypeSlim>();

			if (type != null)
			{
				// intellisense treats these the same
				type.Properties.ForEach(p => this.mMembers.Add(p));
				type.Methods.ForEach(m => this.mMembers.Add(m));
				type.Events.ForEach(e => this.mMembers.Add(e));
			}
		}

		string IIntellisenseProvider.GetMemberPrefix()
		{
			return this.mMemberPrefix;
		}

		ICollection<MemberPrototypeSlim> IIntellisenseProvider.GetMembers()
		{
			// The internal list itself is returned, so callers share it with this instance.
			return this.mMembers;
		}
	}

	/// <summary>
	/// Creates <see cref="IIntellisenseProvider"/> instances for code file solution items.
	/// </summary>
	public static class IntellisenseProviderCreator
	{
		/// <summary>
		/// Takes care of creating <see cref="IntellisenseProvider"/> in case a valid .design.json file exist in the target extension project.
		/// </summary>
		public static IIntellisenseProvider CreateIntellisenseProvider(ICodeFileSolutionItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// Only items sitting directly in a folder item qualify; anything else gets null.
			if (!(item.Parent is IFolderSolutionItem))
				return null;

			var folder = (IFolderSolutionItem)item.Parent;
			if (!folder.IsExpressTranslatorsFolder && !folder.IsExtensionsFolder)
				return null;

			// The design file is the first child whose file name ends with .design.json, ignoring
			// case; with none, null is returned.
			var designFile = item.GetItems<IPathedSolutionItem>().Where(i => i.FileName.EndsWith(".design.json", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (designFile == null)
                return null;

			// Every provider created here uses the prefix NativeControl.
			var provider = new IntellisenseProvider("NativeControl", designFile.FileNameWithPath);
			return provider;
		}
	}
}

/*
 * Keeps designer resources in one in-memory dictionary. The same object is handed out as both
 * reader and writer for every culture, so whatever is written can be read back and enumerated from
 * it. For each name, the first value written is kept. Close on either side, or Dispose, empties
 * the store.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;

namespace RaltaRix.Serialization.CodeDom
{
	public class CodeDomResourceService : IResourceService, IResourceReader, IEnumerable, IDisposable, IResourceWriter
	{
		private const string NAME_PROP = ".Name";
		private const string THIS_COMP_NAME = "$this";
		private Dictionary<string, object> mResources = new Dictionary<string, object>(4);

		public Dictionary<string, object> GetResources(ComponentCollection comps)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>(this.mResources.Count);
			foreach (string text in this.mResources.Keys)
			{
				// Drops "X.Name" entries whose X is "$this" or a component in comps. For example,
				// "button1.Name" is skipped when comps holds button1, while "label2.Name" is kept
				// if there is no label2. With null comps, every entry is copied.
				if (comps != null && text.EndsWith(".Name"))
				{
					string b = text.Substring(0, text.Length - ".Name".Length);
					if (b == "$this" || comps[b] != null)
					{
						continue;
					}
				}
				dictionary.Add(text, this.mResources[text]);
			}
			return dictionary;
		}

		public Dictionary<string, object> GetResources()
		{
			return this.GetResources(null);
		}

		/// <summary>
		/// The culture is ignored, so all cultures share this one store.
		/// </summary>
		IResourceReader IResourceService.GetResourceReader(CultureInfo info)
		{
			return this;
		}

		IResourceWriter IResourceService.GetResourceWriter(CultureInfo info)
		{
			return this;
		}

		void IDisposable.Dispose()
		{
			this.mResources.Clear();
		}

		void IResourceReader.Close()
		{
			((IDisposable)this).Dispose();
		}

		IDictionaryEnumerator IResourceReader.GetEnumerator()
		{
			return this.mResources.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.mResources.GetEnumerator();
		}

		/// <summary>
		/// A later write under an existing name is ignored, not replaced.
		/// </summary>
		void IResourceWriter.AddResource(string name, byte[] value)
		{
			if (!this.mResources.ContainsKey(name))
			{
				this.mResources.Add(name, value);
			}
		}

		void IResourceWriter.AddResource(string name, object value)
		{
			if (!this.mResources.ContainsKey(name))
			{
				this.mResources.Add(name, value);
			}
		}
		
		void IResourceWriter.AddResource(string name, string value)
		{
			if (!this.mResources.ContainsKey(name))
			{
				this.mResources.Add(name, value);
			}
		}

		void IResourceWriter.Close()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Nothing is flushed here; resources only ever live in the dictionary.
		/// </summary>
		void IResourceWriter.Generate()
		{
		}
	}
}

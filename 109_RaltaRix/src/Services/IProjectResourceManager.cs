/*
 * Disposable store of named string values in a project resource file. Values can carry an optional
 * comment, edits can be bracketed by BeginUpdate and EndUpdate, and the store gives access to a
 * message manifest XmlDocument and its owner assembly.
 */
using System;
using System.Reflection;
using System.Xml;

namespace RaltaRix.Services
{
	public interface IProjectResourceManager : IDisposable
	{
		string FileName { get; }

		bool ValueExists(string name);
		string ReadValue(string name);

		/// <summary>
		/// IsWriteable is a separate check next to the Write, Remove and Clear methods.
		/// </summary>
		bool IsWriteable();
		void WriteValue(string name, string value);
		void WriteValue(string name, string value, string comment);
		void RemoveValue(string name);
		void ClearValues();
		void BeginUpdate();
		void EndUpdate();

		XmlDocument GetMessageManifestXmlDoc();
		Assembly GetOwnerAssembly();
	}
}

/*
 * Manages the named parameters of entry and exit points: adds, removes, renames and retypes them,
 * looks up one or all, gives each parameter's proxy ID, and builds the method info they form.
 */
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Defines the methods needed to expose EntryPoint and ExitPoint parameters.
	/// </summary>
	public interface IParamHost
	{
		DynamicParameterInfo[] GetParameters();
		DynamicParameterInfo GetParameter(string paramName);
		ComponentIdentity GetParamProxyId(string paramName);
		void AddParameter(string paramName, System.Type paramType, bool isIn, bool isOut);
		void RemoveParameter(string paramName);
		bool ChangeParameterType(string paramName, System.Type newType);
		void RenameParameter(string oldName, string newName);
		DynamicMethodInfo GetMethodInfo();
		System.Collections.IList Controls { get; }
	}
}

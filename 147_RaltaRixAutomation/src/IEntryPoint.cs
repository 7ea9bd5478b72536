/*
 * Parameter host for an automation's entry: exposes its automator, alias, input parameters and
 * return type, plus per-execution data access by name.
 */
using RaltaRix.Design;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Automation
{
	public interface IEntryPoint : IParamHost
	{
		IAutomator Automator { get; }
		string AliasName { get; }
		DynamicParameterInfo[] GetInputParameters();
		System.Type GetReturnType();
		object GetDataValue(string outputName, ExecutionEventArgs executionArgs);
		void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs);
	}
}

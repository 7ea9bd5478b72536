/*
 * Bundles the context id, runtime info and flags that ChildRuntimeManager.StartRuntimes hands to
 * each child runtime.
 */
namespace Torrovio.Runtime.Core;

public class RuntimeStartArguments
{
	public string ContextId { get; set; }

	public RuntimeInfo RuntimeInfo { get; set; }

	public bool RunLocal { get; set; }

	public bool SuppressProjectStarted { get; set; }
}

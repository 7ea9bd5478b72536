/*
 * Answers whether a given shell context is currently active.
 */
namespace RaltaRix.Design;

public interface IDesignerShellContextService
{
	bool IsContextActive(ShellContext context);
}

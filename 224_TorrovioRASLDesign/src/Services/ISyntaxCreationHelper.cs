/*
 * Lists the components an automator holds as locals.
 */
namespace Torrovio.RASL.Design.Services;
using global::RaltaRix.Automation;

using System.ComponentModel;

public interface ISyntaxCreationHelper {
	IEnumerable<IComponent> GetLocals(IAutomator automator);
}

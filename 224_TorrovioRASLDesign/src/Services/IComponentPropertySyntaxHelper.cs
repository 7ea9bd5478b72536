/*
 * Adds property assignment syntax for a component's values to a NewSyntax node.
 */
namespace Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

using System.ComponentModel;

public interface IComponentPropertySyntaxHelper {
	void CreatePropertyAssignments(NewSyntax newSyntax, IComponent component);
}

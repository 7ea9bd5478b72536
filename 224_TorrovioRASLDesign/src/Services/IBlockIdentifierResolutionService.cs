/*
 * Maps design elements to the identifier names that stand for them in syntax, each scoped by the
 * automation's ComponentIdentity. Blocks, ports and host members each get their own overload, and
 * GetPortMemberName gives only a port's member name.
 */
namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Design;

public interface IBlockIdentifierResolutionService {

	string GetIdentifierName(IConnectionBlock block, ComponentIdentity automationId);
	string GetIdentifierName(IConnectionPort port, ComponentIdentity automationId);
	string GetIdentifierName(IConnectableHost host, ComponentIdentity automationId, string memberName);
	string GetPortMemberName(IConnectionPort port);
}

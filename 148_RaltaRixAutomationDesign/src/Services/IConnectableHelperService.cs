
/*
 * Answers design-time questions about a connectable host: its design info, whether it must host a
 * member, can be renamed, always executes or shows keys, and its block color.
 */
using RaltaRix.Design;

namespace RaltaRix.Automation.Design.Services
{
    public interface IConnectableHelperService
    {
        ConnectableHostDesignInfo GetDesigner(IConnectableHost connectableHost);
        bool MustHostMember(IConnectableHost connectableHost);
        bool CanRenameInstance(IConnectableHost connectableHost);
        bool AlwaysExecutes(IConnectableHost connectableHost);
        bool AllowShowKeys(IConnectableHost connectableHost);
        ConnectionBlockColor GetConnectionBlockColor(IConnectableHost connectableHost);
    }
}

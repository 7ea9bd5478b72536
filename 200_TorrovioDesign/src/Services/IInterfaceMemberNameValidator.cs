/*
 * Declares checking a member name within a container id, with an error message for invalid names.
 */
namespace Torrovio.Design.Services;

public interface IInterfaceMemberNameValidator
{
    bool IsValidMemberName(string containerId, string name, out string errorMessage);
}

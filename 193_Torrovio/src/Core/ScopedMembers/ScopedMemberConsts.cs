/*
 * Holds the resource file name, and the resource name reuses that same value.
 */
namespace Torrovio.Core.ScopedMembers;

public static class ScopedMemberConsts
{
    public static readonly string RESOURCE_FILE = "Members";
    public static readonly string RESOURCE_NAME = RESOURCE_FILE;
}

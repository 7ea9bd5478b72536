/*
 * Shared constants for the RASL file extension and the Globals name.
 */
namespace Torrovio.RASL.Design;

public static class RASLConsts
{
    public const string LANGUAGE_EXTENSION = ".rasl";
    public const string GLOBALS = "Globals";
}

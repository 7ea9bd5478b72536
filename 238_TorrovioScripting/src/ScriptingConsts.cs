/*
 * Holds shared naming constants for scripts. The assembly name and the deployment folder name both
 * hold the same string.
 */
namespace Torrovio.Scripting
{
    /// <summary>
    /// 	<para>
    /// Miscellaneous scripting constant values.
    /// </para>
    /// </summary>
    public static class ScriptingConsts
    {
        public static readonly string SCRIPTS_ASSEMBLY_NAME = "_scripts_";

		public static readonly string SCRIPTS_DEPLOYMENT_FOLDER = "_scripts_";
    }
}
